/*
 * Drives the plug-in's Cameras endpoint with an inventory holding one DVR whose cameras are Lobby,
 * Yard and Dock, where the star marks Yard as PTZ. The tests cover listing, where a PTZ camera
 * expands into presets, starting and stopping recordings, refusing unknown cameras, a DVR that
 * stops answering, and the overlay spacing helper. Each DVR test uses its own address because the
 * stub's SystemFactory keeps one system per address and port for the whole process.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dranetia.DigitalSentry.Tests
{
	public class CameraTests
	{
		const string Base = PluginServer.Base;

		static PluginServer WithDvr(string ipAddress)
		{
			var lServer = PluginServer.Start(ipAddress + "|18772|1:Lobby|2:Yard*|3:Dock");
			lServer.AddDvr(ipAddress);
			return lServer;
		}

		/// <summary>
		/// Sends the form as a PUT body with an empty query and parses the JSON answer.
		/// </summary>
		static JObject Put(PluginServer server, string form)
		{
			return JObject.Parse(server.Send("PUT", Base + "/Cameras", "", form));
		}

		[Fact]
		public void CamerasAreListedWithThePtzCameraAsPresetsOneToFour()
		{
			var lServer = WithDvr("127.0.0.10");
			var lValues = JObject.Parse(lServer.Send("GET", Base + "/Cameras", "deviceId=7F00000A"))["Values"];
			Assert.Equal(new[] { "Lobby", "Yard PTZ:1", "Yard PTZ:2", "Yard PTZ:3", "Yard PTZ:4", "Dock" }, lValues.Select(v => (string)v["Name"]));
			Assert.Contains("<Value>2:3</Value>", lServer.Send("GET", Base + "/Cameras", "deviceId=7F00000A&format=xml"));
		}

		[Fact]
		public void StopWithTheStartsIdsAnswersItsGuidOnce()
		{
			var lServer = WithDvr("127.0.0.11");
			var lStart = Put(lServer, "Recording=true&deviceId=7F00000B&cameraIds=1&cameraIds=3&duration=90&overlay=FrontDoor");
			Assert.True((bool)lStart["Success"]);

			// The stop names the same cameras in the other order and is still matched to the
			// start, answering its Guid.
			var lStop = Put(lServer, "Recording=false&deviceId=7F00000B&cameraIds=3&cameraIds=1");
			Assert.True((bool)lStop["Success"]);
			Assert.Equal((Guid)lStart["Guid"], (Guid)lStop["Guid"]);

			var lAgain = Put(lServer, "Recording=false&deviceId=7F00000B&cameraIds=1&cameraIds=3");
			Assert.False((bool)lAgain["Success"]);
			Assert.Equal("Error: no record request exists for host '127.0.0.11'", (string)lAgain["ErrorMessage"]);
		}

		[Fact]
		public void StartByPresetNameSucceedsAndAnUnknownCameraIsRefused()
		{
			var lServer = WithDvr("127.0.0.12");
			Assert.True((bool)Put(lServer, "Recording=true&deviceId=7F00000C&cameraNames=Yard PTZ:2")["Success"]);

			var lUnknown = Put(lServer, "Recording=true&deviceId=7F00000C&cameraNames=Garage");
			Assert.False((bool)lUnknown["Success"]);
			Assert.Equal("Found no valid Cameras from the provided camera list", (string)lUnknown["ErrorMessage"]);

			// A camera whose name or number only begins with a listed camera's is not that camera.
			Assert.False((bool)Put(lServer, "Recording=true&deviceId=7F00000C&cameraNames=Lobby East")["Success"]);
			Assert.False((bool)Put(lServer, "Recording=true&deviceId=7F00000C&cameraIds=31")["Success"]);
		}

		[Fact]
		public void DvrThatNoLongerAnswersIsReportedUnreachable()
		{
			var lServer = WithDvr("127.0.0.13");
			System.IO.File.WriteAllText(Environment.GetEnvironmentVariable("DVR_INVENTORY"), "");

			var lAnswer = JObject.Parse(lServer.Send("GET", Base + "/Cameras", "deviceId=7F00000D"));
			Assert.False((bool)lAnswer["Success"]);
			Assert.Contains("127.0.0.13:18772", (string)lAnswer["ErrorMessage"]);
		}

		[Fact]
		public void OverlayIsSpacedBetweenItsWordsOnce()
		{
			// Start loads the plug-in assembly so that Single finds it among the loaded
			// assemblies.
			PluginServer.Start();
			var lSpaceIt = AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "Dranetia.DigitalSentry")
				.GetType("Dranetia.DigitalSentry.DSConneXExtensions").GetMethod("SpaceIt");
			Assert.Equal("Front Door Alarm", lSpaceIt.Invoke(null, new object[] { "FrontDoorAlarm" }));
			Assert.Equal("Gate 2", lSpaceIt.Invoke(null, new object[] { "Gate 2" }));
		}
	}
}

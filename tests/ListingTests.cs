/*
 * Checks the plug-in's method description, paging of DVR names, and the configuration list of a
 * DVR's cameras with their PTZ presets.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dranetia.DigitalSentry.Tests
{
	public class ListingTests
	{
		const string Base = PluginServer.Base;

		[Fact]
		public void RadlDescribesMethodsZeroToFourAndStopTakesTheCamerasThatStartTakes()
		{
			var lMethods = (JArray)JObject.Parse(PluginServer.Start().Send("GET", Base + "/Radl"))["Methods"];
			Assert.Equal(new[] { 0, 1, 2, 3, 4 }, lMethods.Select(m => (int)m["Method"]));

			// Index 3 is the start method, whose fixed argument Recording=true tells it apart from
			// the stop at index 4. The stop is also sent as a PUT.
			var lStart = lMethods[3];
			Assert.Equal("PUT", (string)lStart["Verb"]);
			Assert.Equal(new[] { "Recording=true" }, lStart["FixedArguments"].Select(a => (string)a));
			var lSpeed = lStart["Arguments"].Single(a => (string)a["Parameter"] == "speed");
			Assert.Equal(new[] { "slow", "medium", "fast", "alarmboost" }, lSpeed["Values"].Select(v => (string)v["Value"]));

			var lStopCameras = lMethods[4]["Arguments"].Single(a => (bool)a["Multiple"]);
			Assert.Equal((string)lStart["Arguments"].Single(a => (bool)a["Multiple"])["Parameter"], (string)lStopCameras["Parameter"]);
		}

		[Fact]
		public void NamesArePagedByStartAndPageSize()
		{
			var lServer = PluginServer.Start("127.0.0.6|18772|1:Lobby", "127.0.0.7|18772|1:Gate");
			lServer.AddDvr("127.0.0.6");
			lServer.AddDvr("127.0.0.7");

			// start=1 skips one entry and pagesize=1 keeps one, so of 7F000006 and 7F000007 only
			// the latter is expected.
			var lPage = JObject.Parse(lServer.Send("GET", Base + "/Instances/Names", "start=1&pagesize=1"))["Values"];
			Assert.Equal(new[] { "7F000007" }, lPage.Select(v => (string)v["Value"]));
		}

		[Fact]
		public void ConfigurationListsTheDvrsCamerasWithPtzPresets()
		{
			var lServer = PluginServer.Start("127.0.0.8|18772|1:Lobby|2:Yard*", "127.0.0.14|18772|1:Gate");
			lServer.AddDvr("127.0.0.8");
			lServer.AddDvr("127.0.0.14");
			System.IO.File.WriteAllLines(System.Environment.GetEnvironmentVariable("DVR_INVENTORY"), new[] { "127.0.0.8|18772|1:Lobby|2:Yard*" });

			var lValues = JObject.Parse(lServer.Send("GET", Base + "/Instances/Configuration", "deviceid=7F000008"))["Values"];
			// Lobby gives 1, and the PTZ camera Yard gives one value per preset, 2:1 to 2:4.
			Assert.Equal(new[] { "1", "2:1", "2:2", "2:3", "2:4" }, lValues.Select(v => (string)v["Value"]));
			Assert.Equal("Yard PTZ:4", (string)lValues[4]["Name"]);

			// A DVR that no longer answers is not given the cameras of the DVR read before it.
			Assert.Empty(JObject.Parse(lServer.Send("GET", Base + "/Instances/Configuration", "deviceid=7F00000E"))["Values"]);
		}
	}
}

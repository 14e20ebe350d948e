/*
 * Covers adding, validating and editing DVR instances through the create form. It also checks that
 * an added DVR is kept in the data folder, so a restarted server still lists it.
 */
using Xunit;

namespace Dranetia.DigitalSentry.Tests
{
	public class DeviceTests
	{
		const string Base = PluginServer.Base;

		[Fact]
		public void AddedDvrIsListedUnderItsAddressIdAndReloadedAfterRestart()
		{
			var lServer = PluginServer.Start("127.0.0.2|18772|1:Lobby|2:Yard*");
			// AddDvr follows the progress page until no PendingDeviceId remains, so this is the
			// final page.
			Assert.Contains("was created", lServer.AddDvr("127.0.0.2"));
			Assert.Contains("\"Value\":\"7F000002\"", lServer.Send("GET", Base + "/Instances/Names"));

			Assert.Contains("\"Value\":\"7F000002\"", lServer.Restart().Send("GET", Base + "/Instances/Names"));
		}

		[Fact]
		public void BadAddressComesBackFlagged()
		{
			// 10.0.0 has three parts, so the form returns with the field marked as an error and
			// its value kept.
			var lPage = PluginServer.Start().Send("POST", Base + "/Create", "", "IPAddress=10.0.0&Port=18772&Username=admin&Password=admin&Id=&Create=1");
			Assert.Contains("name=\"IPAddress\" value=\"10.0.0\" class=\"error\"", lPage);
			Assert.Contains("A valid IP Address must be provided.", lPage);
		}

		[Fact]
		public void AddressWithoutDvrEndsInTheFormWithTheFailure()
		{
			// Start was given no inventory lines, so nothing answers at 127.0.0.9.
			var lPage = PluginServer.Start().AddDvr("127.0.0.9");
			Assert.Contains("Failed to connect to system.", lPage);
			Assert.Contains("name=\"IPAddress\" value=\"127.0.0.9\"", lPage);
		}

		[Fact]
		public void EditPageShowsTheDvrAndItsPostModifiesThatDvr()
		{
			var lServer = PluginServer.Start("127.0.0.3|18772|1:Lobby");
			lServer.AddDvr("127.0.0.3");
			var lPage = lServer.Send("GET", Base + "/Config/Page", "deviceid=7F000003");
			Assert.Contains("name=\"Id\" value=\"7F000003\"", lPage);
			Assert.Contains("name=\"Create\" value=\"0\"", lPage);
			Assert.Contains("name=\"IPAddress\" value=\"127.0.0.3\"", lPage);

			// Passing the id posts Create=0, which edits the existing DVR. The listing afterwards
			// still holds its id once.
			Assert.Contains("was modified", lServer.AddDvr("127.0.0.3", "7F000003", "18773"));
			Assert.Contains("name=\"Port\" value=\"18773\"", lServer.Send("GET", Base + "/Config/Page", "deviceid=7F000003"));
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(lServer.Send("GET", Base + "/Instances/Names"), "7F000003"));

			int lStatus;
			lServer.Send("GET", Base + "/Config/Page", "deviceid=7F0000FF", "", out lStatus);
			Assert.Equal(404, lStatus);
		}
	}
}

/*
 * Loads the plug-in with an empty inventory and checks that its create page is served with the
 * default port, user and Create=1, and that other paths give 404.
 */
using Xunit;

namespace Dranetia.DigitalSentry.Tests
{
	public class StartTests
	{
		[Fact]
		public void LoadedPluginServesTheCreatePageAndUnknownPathsAre404()
		{
			var lServer = PluginServer.Start();
			int lStatus;
			var lPage = lServer.Send("GET", PluginServer.Base + "/Create/Page", "", "", out lStatus);
			Assert.Equal(200, lStatus);
			Assert.Contains("name=\"Port\" value=\"18772\"", lPage);
			Assert.Contains("name=\"Username\" value=\"admin\"", lPage);
			Assert.Contains("name=\"Create\" value=\"1\"", lPage);

			lServer.Send("GET", PluginServer.Base + "/Nothing", "", "", out lStatus);
			Assert.Equal(404, lStatus);
		}
	}
}

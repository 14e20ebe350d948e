using System;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using HttpServer;
using HttpServer.MVC.Routing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dranetia.DigitalSentry.Tests
{
	/// <summary>The server as its Main joins it (plug-in loaded from its build folder by MEF), with its
	/// own data folder and DVR inventory, and requests sent through its router.</summary>
	public class PluginServer
	{
		public const string Base = "/Dranetia/DigitalSentry/Dsconnex";
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
		readonly Router _router;
		readonly string _dataFolder, _inventory;

		public PluginServer(string dataFolder, string inventory)
		{
			_dataFolder = dataFolder;
			_inventory = inventory;
			Environment.SetEnvironmentVariable("RULEACTION_DATA", dataFolder);
			Environment.SetEnvironmentVariable("DVR_INVENTORY", inventory);
			// The plug-in's Dranetia.DS.Config.Xml names the DVR SDK from the repository's root, where the README starts the server.
			Directory.SetCurrentDirectory(Root);
			_router = RuleActionServer.Program.Load(Path.Combine(Root, "src/bin/Debug/net48"));
		}

		/// <summary>A server on a new data folder and an inventory of the given lines.</summary>
		public static PluginServer Start(params string[] inventory)
		{
			var lFolder = Path.Combine(Path.GetTempPath(), "dranetia-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(lFolder);
			File.WriteAllLines(Path.Combine(lFolder, "inventory.txt"), inventory);
			return new PluginServer(lFolder, Path.Combine(lFolder, "inventory.txt"));
		}

		/// <summary>A new server on the same data folder and inventory.</summary>
		public PluginServer Restart()
		{
			return new PluginServer(_dataFolder, _inventory);
		}

		public string Send(string method, string path, string query = "", string form = "")
		{
			int lStatus;
			return Send(method, path, query, form, out lStatus);
		}

		public string Send(string method, string path, string query, string form, out int status)
		{
			string lBody;
			status = _router.Handle(new HttpRequest(method, path, new HttpInput(query), new HttpInput(form), new NameValueCollection()), out lBody);
			return lBody;
		}

		/// <summary>Posts the DVR form, then, as the progress page does, its PendingDeviceId until another page answers.</summary>
		public string AddDvr(string ipAddress, string id = "", string port = "18772")
		{
			var lPage = Send("POST", Base + "/Create", "", string.Format("IPAddress={0}&Port={1}&Username=admin&Password=admin&Id={2}&Create={3}", ipAddress, port, id, id == "" ? "1" : "0"));
			for (int i = 0; i < 100 && lPage.Contains("PendingDeviceId"); i++)
			{
				Thread.Sleep(100);
				lPage = Send("POST", Base + "/Create/Progress", "", "PendingDeviceId=" + Regex.Match(lPage, "name=\"PendingDeviceId\" value=\"([^\"]*)\"").Groups[1].Value);
			}
			return lPage;
		}
	}
}

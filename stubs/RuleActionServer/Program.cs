// Stand-in for the rule-action server program: it loads the web-server plug-ins of a folder by MEF,
// runs each controller's discovery and serves their routes over HTTP.
// Settings (environment): RULEACTION_LISTEN, the listen prefix (default http://127.0.0.1:8090/);
// RULEACTION_DATA, the folder of saved device data (default ./data).
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using HttpServer;
using HttpServer.MVC.Routing;
using Infinias.EAC.RuleAction.Discovery;
using Infinias.EAC.RuleAction.WebServerPlugin;
using log4net;
using log4net.Config;

namespace RuleActionServer
{
	public static class Program
	{
		static readonly ILog _log = LogManager.GetLogger(typeof(Program));

		public static void Main(string[] args)
		{
			BasicConfigurator.Configure(LogManager.GetRepository(typeof(Program).Assembly));
			var lRouter = Load(args.Length > 0 ? args[0] : ".");
			var lPrefix = Environment.GetEnvironmentVariable("RULEACTION_LISTEN");
			var lListener = new HttpListener();
			lListener.Prefixes.Add(string.IsNullOrEmpty(lPrefix) ? "http://127.0.0.1:8090/" : lPrefix);
			lListener.Start();
			Console.WriteLine("Listening on {0}", lListener.Prefixes.First());
			while (true)
			{
				var lContext = lListener.GetContext();
				ThreadPool.QueueUserWorkItem(_ => Serve(lRouter, lContext));
			}
		}

		/// <summary>
		/// Composes the plug-ins of the folder (a TypeCatalog of its exported types, so that no other
		/// type is read before a plug-in registers its library loaders), registers their controllers
		/// and runs each one's discovery.
		/// </summary>
		public static Router Load(string pluginFolder)
		{
			var lTypes = new List<Type>();
			foreach (var lFile in Directory.GetFiles(pluginFolder, "*.dll"))
			{
				if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(lFile))))
					continue;
				Type[] lAll;
				try
				{
					lAll = Assembly.LoadFrom(lFile).GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					lAll = e.Types.Where(t => t != null).ToArray();
				}
				lTypes.AddRange(lAll.Where(t => t.IsDefined(typeof(ExportAttribute), false)));
			}
			var lContainer = new CompositionContainer(new TypeCatalog(lTypes));
			var lRouter = new Router();
			var lContracts = lTypes.SelectMany(t => t.GetCustomAttributes(typeof(ExportAttribute), false).Cast<ExportAttribute>())
				.Where(a => a.ContractType == typeof(IWebServerPlugin)).Select(a => a.ContractName);
			foreach (var lContract in lContracts)
			{
				foreach (var lController in lContainer.GetExportedValue<IWebServerPlugin>(lContract).Controllers)
				{
					lRouter.Add(lController);
					var lDiscovery = lController as ControllerBase;
					if (lDiscovery != null)
					{
						lDiscovery.BeginDiscoverDevice();
						lDiscovery.EndDiscoverDevice();
					}
					var lDevices = lController as IDevicesController;
					if (lDevices != null)
						Console.WriteLine("{0}: {1}", lDevices.Name, lDevices.CreateUIPath);
				}
			}
			return lRouter;
		}

		static void Serve(Router router, HttpListenerContext context)
		{
			try
			{
				var lRequest = context.Request;
				string lForm;
				using (var lReader = new StreamReader(lRequest.InputStream))
					lForm = lReader.ReadToEnd();
				string lBody;
				context.Response.StatusCode = router.Handle(new HttpRequest(lRequest.HttpMethod, lRequest.Url.AbsolutePath,
					new HttpInput(lRequest.Url.Query.TrimStart('?')), new HttpInput(lForm), lRequest.Headers), out lBody);
				context.Response.ContentType = (lBody.StartsWith("{") ? "application/json" : lBody.StartsWith("<html") ? "text/html" : lBody.StartsWith("<") ? "application/xml" : "text/plain") + "; charset=utf-8";
				var lBytes = Encoding.UTF8.GetBytes(lBody);
				context.Response.OutputStream.Write(lBytes, 0, lBytes.Length);
			}
			catch (Exception e)
			{
				_log.Error("Request failed", e);
				context.Response.StatusCode = 500;
			}
			context.Response.Close();
		}
	}
}

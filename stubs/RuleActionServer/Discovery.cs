// Stand-in for the rule-action server's discovery framework (Infinias.EAC.RuleAction.Discovery):
// controller bases, devices and their saved data, RADL attributes, configuration-page contracts and
// the server's own progress, completion and 404 pages. Only what the plug-in and the server use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Antlr4.StringTemplate;
using HttpServer;
using HttpServer.Headers;
using HttpServer.MVC.Controllers;
using HttpServer.MVC.Routing;
using Infinias.EAC.RuleAction.Discovery.AssemblyLoader;
using Infinias.EAC.RuleAction.Rule;
using Infinias.EAC.RuleAction.WebServerPlugin;
using Infinias.EAC.WebSerializer;
using log4net;
using Newtonsoft.Json;

namespace Infinias.EAC.RuleAction.Discovery.AssemblyLoader
{
	/// <summary>Answers the assembly for a library that the runtime can't find.</summary>
	public delegate Assembly LibraryLoader(string library);
}

namespace Infinias.EAC.RuleAction.Discovery
{
	#region Controllers

	public abstract class ControllerBase : RequestController
	{
		protected WebSerializer.WebSerializer _serializer = new WebSerializer.WebSerializer();

		protected ControllerBase()
		{
			Logfile = LogManager.GetLogger(GetType());
		}

		public ILog Logfile { get; private set; }

		public virtual void BeginDiscoverDevice() { }
		public virtual void EndDiscoverDevice() { }

		public List<NameValuePair> GetTrueFalse()
		{
			return new List<NameValuePair> { new NameValuePair("True", "true"), new NameValuePair("False", "false") };
		}

		/// <summary>The answer's format asked for in the query or form: "json" unless given.</summary>
		protected string Format
		{
			get
			{
				var lFormat = Request.QueryString["format"].Value;
				lFormat = string.IsNullOrEmpty(lFormat) ? Request.Form["format"].Value : lFormat;
				return string.IsNullOrEmpty(lFormat) ? "json" : lFormat;
			}
		}
	}

	public abstract class ControllerBase<TController> : ControllerBase where TController : ControllerBase<TController>
	{
		protected ControllerBase() { }
		protected ControllerBase(TController controller) { }
	}

	/// <summary>A controller that manages devices; the server prints its name and create page.</summary>
	public interface IDevicesController
	{
		string Name { get; }
		string CreateUIPath { get; }
	}

	public abstract class DevicesControllerBase<TController, TDevice> : ControllerBase<TController>, IDevicesController
		where TController : DevicesControllerBase<TController, TDevice>
		where TDevice : DeviceInstance<TDevice>
	{
		protected DevicesControllerBase()
		{
			DeviceContainer = new DeviceContainer<TDevice>();
			LoginRetryDelay = 5;
		}

		protected DevicesControllerBase(TController controller) : base(controller)
		{
			DeviceContainer = controller.DeviceContainer;
			DeviceConfiguration = controller.DeviceConfiguration;
			Name = controller.Name;
			CreateUIPath = controller.CreateUIPath;
			LoginRetryDelay = controller.LoginRetryDelay;
		}

		public string Name { get; set; }
		public string CreateUIPath { get; set; }
		public Configuration DeviceConfiguration { get; set; }
		public DeviceContainer<TDevice> DeviceContainer { get; private set; }
		/// <summary>Seconds to wait before the saved data is read again.</summary>
		public int LoginRetryDelay { get; set; }

		public override void BeginDiscoverDevice()
		{
			BeginDiscoverDevices();
		}

		public override void EndDiscoverDevice()
		{
			EndDiscoverDevices();
		}

		public abstract void BeginDiscoverDevices();
		public abstract void EndDiscoverDevices();

		public void RegisterLibraryLoader(string library, LibraryLoader loader)
		{
			AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
				string.Equals(new AssemblyName(args.Name).Name + ".dll", library, StringComparison.OrdinalIgnoreCase) ? loader(library) : null;
		}

		#region Saved data

		/// <summary>One file a controller in the data folder that the setting RULEACTION_DATA names.</summary>
		string PersistentFile
		{
			get
			{
				var lFolder = Environment.GetEnvironmentVariable("RULEACTION_DATA");
				return Path.Combine(string.IsNullOrEmpty(lFolder) ? "data" : lFolder, GetType().Name + ".json");
			}
		}

		public T GetPersistentData<T>()
		{
			return File.Exists(PersistentFile) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(PersistentFile)) : default(T);
		}

		public void SetPersistentData(object data)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(PersistentFile));
			File.WriteAllText(PersistentFile, JsonConvert.SerializeObject(data, Formatting.Indented));
		}

		#endregion

		#region Devices

		public TDevice GetDeviceFromId(string id)
		{
			return DeviceContainer.Devices.FirstOrDefault(d => string.Equals(d.Id, id, StringComparison.OrdinalIgnoreCase));
		}

		public TDevice GetDeviceFromId(DeviceIdContract contract)
		{
			return GetDeviceFromId(contract.DeviceId);
		}

		public Credentials GetCredentials(HttpRequest request)
		{
			var lHeader = new AuthorizationHeader(request.Headers["Authorization"]);
			return new Credentials(lHeader.User, lHeader.Password);
		}

		/// <summary>The form of the device that the query's deviceid names, or the 404 page.</summary>
		public string GetConfigurationPage<TContract>() where TContract : CustomConfigurationBase<TContract, TDevice>, new()
		{
			var lDevice = GetDeviceFromId(Request.QueryString["deviceid"].Value);
			if (lDevice == null)
				return CustomConfigurationBase<TContract, TDevice>.HttpError404;
			var lContract = new TContract();
			lContract.CopyFrom(lDevice);
			return lContract.RenderPage();
		}

		/// <summary>Each device's name and id, paged by the query's start and pagesize.</summary>
		public string GetDevicesInstancesNames(MethodBase method)
		{
			int lStart, lPageSize;
			if (!int.TryParse(Request.QueryString["start"].Value, out lStart))
				lStart = 0;
			if (!int.TryParse(Request.QueryString["pagesize"].Value, out lPageSize))
				lPageSize = 100;
			var lNames = DeviceContainer.Devices.Skip(lStart).Take(lPageSize).Select(d => new NameValuePair(d.Name, d.Id)).ToList();
			return _serializer.Serialize(new RealizedArgumentValues<NameValuePair>(lNames, string.Empty), Format);
		}

		/// <summary>The inputs and outputs of the device that the query's deviceid names.</summary>
		public string GetDevicesInstancesConfiguration()
		{
			var lDevice = GetDeviceFromId(Request.QueryString["deviceid"].Value);
			if (lDevice == null || lDevice.DeviceConfiguration == null)
				return _serializer.Serialize(new RealizedArgumentValues<NameValuePair>(new List<NameValuePair>(), "No configuration for this device id"), Format);
			return _serializer.Serialize(new RealizedArgumentValues<NameValuePair>(lDevice.DeviceConfiguration.IOConfiguration.Values, string.Empty), Format);
		}

		#endregion

		/// <summary>The rule-action methods that the controller's attributes describe.</summary>
		public string GetRadl()
		{
			var lMethods = new List<RadlMethodDescription>();
			foreach (var lMethod in GetType().GetMethods())
			{
				var lAttributes = lMethod.GetCustomAttributes(true);
				foreach (var lRadl in lAttributes.OfType<RadlMethodAttribute>())
				{
					string lVerb;
					var lPath = Router.RouteOf(lMethod, out lVerb);
					lMethods.Add(new RadlMethodDescription
					{
						Method = lRadl.Method,
						Description = lRadl.Description,
						Verb = lVerb,
						Path = lPath,
						FixedArguments = lAttributes.OfType<FixedArgumentAttribute>().Where(a => a.Method == lRadl.Method).Select(a => a.Argument).ToList(),
						Arguments = lAttributes.OfType<RadlArgumentAttribute>().Where(a => a.Method == lRadl.Method).Select(a => new RadlArgumentDescription
						{
							Name = a.Name,
							Parameter = a.Parameter,
							Required = a.Required,
							Multiple = a.Multiple,
							Description = a.Description,
							Values = a is RealizedArgumentAttribute && ((RealizedArgumentAttribute)a).ValuesMethod != null
								? (List<NameValuePair>)GetType().GetMethod(((RealizedArgumentAttribute)a).ValuesMethod).Invoke(this, null) : null,
							Uri = a is UnrealizedArgumentAttribute ? ((UnrealizedArgumentAttribute)a).Uri : null
						}).ToList()
					});
				}
			}
			return _serializer.Serialize(new RadlDescription { Name = Name, Methods = lMethods.OrderBy(m => m.Method).ToList() }, Format);
		}
	}

	#endregion

	#region RADL attributes

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class RadlMethodAttribute : Attribute
	{
		public RadlMethodAttribute(int method, string description)
		{
			Method = method;
			Description = description;
		}

		public int Method { get; private set; }
		public string Description { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class FixedArgumentAttribute : Attribute
	{
		public FixedArgumentAttribute(int method, string argument)
		{
			Method = method;
			Argument = argument;
		}

		public int Method { get; private set; }
		public string Argument { get; private set; }
	}

	public abstract class RadlArgumentAttribute : Attribute
	{
		protected RadlArgumentAttribute(int method, string name, string parameter, bool required, bool multiple, string description)
		{
			Method = method;
			Name = name;
			Parameter = parameter;
			Required = required;
			Multiple = multiple;
			Description = description;
		}

		public int Method { get; private set; }
		public string Name { get; private set; }
		public string Parameter { get; private set; }
		public bool Required { get; private set; }
		public bool Multiple { get; private set; }
		public string Description { get; private set; }
	}

	/// <summary>An argument whose values the controller's method named valuesMethod lists.</summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class RealizedArgumentAttribute : RadlArgumentAttribute
	{
		public RealizedArgumentAttribute(int method, string name, string parameter, bool required, bool multiple, string description, string valuesMethod)
			: base(method, name, parameter, required, multiple, description)
		{
			ValuesMethod = valuesMethod;
		}

		public string ValuesMethod { get; private set; }
	}

	/// <summary>An argument whose values the URI lists.</summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class UnrealizedArgumentAttribute : RadlArgumentAttribute
	{
		public UnrealizedArgumentAttribute(int method, string name, string parameter, bool required, bool multiple, string description, string uri)
			: base(method, name, parameter, required, multiple, description)
		{
			Uri = uri;
		}

		public string Uri { get; private set; }
	}

	#endregion

	#region Devices

	public class DeviceContainer<TDevice>
	{
		public DeviceContainer()
		{
			Devices = new List<TDevice>();
		}

		public List<TDevice> Devices { get; private set; }
	}

	public abstract class DeviceInstance<TDevice> where TDevice : DeviceInstance<TDevice>
	{
		[JsonProperty]
		Credentials _credentials = new Credentials(string.Empty, string.Empty);

		protected DeviceInstance() { }

		protected DeviceInstance(string id, string ipAddress, string name, int port, bool online, DeviceConfiguration config)
		{
			Id = id;
			IPAddress = ipAddress;
			Name = name;
			Port = port;
			DeviceConfiguration = config;
		}

		public string Id { get; set; }
		public string Name { get; set; }
		public string IPAddress { get; set; }
		public int Port { get; set; }
		public DeviceConfiguration DeviceConfiguration { get; set; }

		public Credentials GetCredentials()
		{
			return _credentials;
		}

		public void SetCredentials(Credentials credentials)
		{
			_credentials = credentials;
		}
	}

	public class DeviceConfiguration
	{
		public DeviceConfiguration(object settings, IOConfiguration ioConfiguration, string configurationPageUri)
		{
			IOConfiguration = ioConfiguration;
			ConfigurationPageUri = configurationPageUri;
		}

		public IOConfiguration IOConfiguration { get; private set; }
		public string ConfigurationPageUri { get; private set; }
	}

	/// <summary>A device's inputs and outputs; it keeps its own copy of the pairs it is given.</summary>
	public class IOConfiguration
	{
		public IOConfiguration(List<NameValuePair> values)
		{
			Values = new List<NameValuePair>(values);
		}

		public List<NameValuePair> Values { get; private set; }
	}

	public class BaseCredentials
	{
		public BaseCredentials() { }

		public BaseCredentials(string username, string password)
		{
			Username = username;
			Password = password;
		}

		public string Username { get; set; }
		public string Password { get; set; }
	}

	public class Credentials : BaseCredentials
	{
		public Credentials(string username, string password) : base(username, password) { }
	}

	public class DeviceIdContract
	{
		public string DeviceId { get; set; }
	}

	public class NameValuePair
	{
		public NameValuePair(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; set; }
		public string Value { get; set; }
	}

	public class RealizedArgumentValues<T>
	{
		public RealizedArgumentValues(List<T> values, string error)
		{
			Values = values;
			Error = error;
		}

		public List<T> Values { get; private set; }
		public string Error { get; private set; }
	}

	public abstract class SerializableContract<T>
	{
		public override string ToString()
		{
			return ToString("json");
		}

		public string ToString(string format)
		{
			return new WebSerializer.WebSerializer().Serialize(this, format);
		}
	}

	/// <summary>A device id is the hex of its IPv4 address: 192.168.1.5 is C0A80105, and back.</summary>
	public static class DeviceIdExtensions
	{
		public static string ToDeviceId(this string ipAddress)
		{
			IPAddress lAddress;
			return IPAddress.TryParse(ipAddress, out lAddress) ? BitConverter.ToString(lAddress.GetAddressBytes()).Replace("-", "") : ipAddress;
		}

		/// <summary>A raw IP address stays as it is.</summary>
		public static string ToIPAddress(this string deviceId)
		{
			if (string.IsNullOrEmpty(deviceId) || deviceId.Contains(".") || deviceId.Length != 8)
				return deviceId;
			return new IPAddress(Enumerable.Range(0, 4).Select(i => Convert.ToByte(deviceId.Substring(i * 2, 2), 16)).ToArray()).ToString();
		}
	}

	#endregion

	#region Configuration pages

	public enum RenderMode { write, Create, Modify }

	/// <summary>A device's configuration form: rendered from the plug-in's DefaultHtmlPage.</summary>
	public abstract class CustomConfigurationBase<TContract, TDevice>
		where TContract : CustomConfigurationBase<TContract, TDevice>
		where TDevice : DeviceInstance<TDevice>
	{
		protected CustomConfigurationBase(RenderMode mode)
		{
			Create = mode == RenderMode.Create ? "1" : "0";
		}

		public static string HttpError404 { get { return Router.NotFoundPage; } }

		public string DefaultHtmlPage { get; set; }
		public string Id { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string ErrorText { get; set; }
		/// <summary>"1" for a new device, "0" for a device that is modified.</summary>
		public string Create { get; set; }

		public abstract bool Validate();

		public virtual void CopyFrom(TDevice device)
		{
			Id = device.Id;
			Username = device.GetCredentials().Username;
			Password = device.GetCredentials().Password;
		}

		/// <summary>DefaultHtmlPage from the plug-in's folder, with this contract's properties as
		/// StringTemplate attributes ($ delimiters).</summary>
		public string RenderPage()
		{
			var lTemplate = new Template(File.ReadAllText(Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), DefaultHtmlPage)), '$', '$');
			foreach (var lProperty in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				lTemplate.Add(lProperty.Name, lProperty.GetValue(this, null));
			return lTemplate.Render();
		}

		public string RenderConfigCompletetPage(RenderMode mode)
		{
			return string.Format("<html><head><title>Done</title></head><body><p>The device was {0}.</p></body></html>",
				mode == RenderMode.Create ? "created" : "modified");
		}
	}

	/// <summary>The server's progress page: it posts PendingDeviceId to ProgressMethod every RefreshRate ms.</summary>
	public class CreatePendingContract
	{
		readonly RenderMode _mode;

		public CreatePendingContract(RenderMode mode)
		{
			_mode = mode;
		}

		public string PendingDeviceId { get; set; }
		public int RefreshRate { get; set; }
		public string ProgressMessage { get; set; }
		public string ProgressMethod { get; set; }
		public string BackgroundColor { get; set; }
		public string Watermark { get; set; }

		/// <summary>A data URI of the image in folder under the controller's plug-in folder.</summary>
		public string ImageToBase64(RequestController controller, string fileName, string type, string folder)
		{
			var lPath = Path.Combine(Path.GetDirectoryName(controller.GetType().Assembly.Location), folder, fileName);
			return string.Format("data:image/{0};base64,{1}", type, Convert.ToBase64String(File.ReadAllBytes(lPath)));
		}

		public string RenderPage()
		{
			return RenderPage(_mode);
		}

		public string RenderPage(RenderMode mode)
		{
			return string.Format("<html><head><title>{0}</title></head><body style=\"background: {1} url('{2}') no-repeat\">" +
				"<form method=\"post\" action=\"{3}\"><input type=\"hidden\" name=\"PendingDeviceId\" value=\"{4}\"/></form><p>{5}</p>" +
				"<script>setTimeout(function () {{ document.forms[0].submit(); }}, {6});</script></body></html>",
				mode == RenderMode.Modify ? "Modifying device" : "Creating device", BackgroundColor, Watermark, ProgressMethod,
				WebUtility.HtmlEncode(PendingDeviceId), WebUtility.HtmlEncode(ProgressMessage), RefreshRate);
		}
	}

	public class CreatePendingContractContainer<TContract>
	{
		public TContract DeviceContract { get; set; }
		public CreatePendingContract PendingContract { get; set; }
		public System.Threading.Thread Thread { get; set; }
		public bool Success { get; set; }
	}

	#endregion
}

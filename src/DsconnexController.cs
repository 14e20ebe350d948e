/*
 * Serves the web endpoints for adding video servers and controlling their cameras. Stored devices
 * are loaded from persistent data at discovery time. A create request validates the form, then
 * starts a background thread that connects, reads the camera names and stores the device, while
 * the pending page polls a progress endpoint until that thread ends. Pending jobs live in a
 * dictionary keyed by the address-derived device id, shared with every clone. Camera endpoints
 * resolve a device by id and pass the request data to the camera helper; the client assembly is
 * found through a configured folder or fixed install paths.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Infinias.EAC.RuleAction.Discovery;
using Infinias.EAC.RuleAction.Discovery.AssemblyLoader;
using Infinias.EAC.RuleAction.WebServerPlugin;
using HttpServer.MVC.Controllers;
using HttpServer;
using HttpServer.MVC.Routing;
using HttpServer.Headers;
using System.Threading;
using Infinias.EAC.WebSerializer;

namespace Dranetia.DigitalSentry
{
	public class DsconnexController : DevicesControllerBase<DsconnexController, DranetiaDSDevice>
	{
		
		/// <summary>
		/// Configuration page URI attached to each device configuration that is built from camera
		/// names.
		/// </summary>
		private const string _configPageUri = "/Dranetia/DigitalSentry/Dsconnex/Config/Page";
		private const string _configFile	= "DSConneXConfig.st";
		/// <summary>
		/// Set as the pending page's ProgressMethod.
		/// </summary>
		private const string _progressPageUri = "/Dranetia/DigitalSentry/Dsconnex/Create/Progress";
		
		private Cameras _cameras;
		/// <summary>
		/// Create jobs in flight, keyed by the device id derived from the IP address.
		/// PostDsconnexCreate adds entries. The progress endpoint removes one when its job has
		/// succeeded or when handling throws.
		/// </summary>
		private Dictionary<string, CreatePendingContractContainer<DSConneXContract>> _deviceCreateDictionary;
		
		public DsconnexController() : base()
		{
			_deviceCreateDictionary = new Dictionary<string, CreatePendingContractContainer<DSConneXContract>>();
			// FindAssembly later reads the VideoSDKFolder value from this configuration.
			DeviceConfiguration = new Infinias.EAC.RuleAction.WebServerPlugin.Configuration(this, "Dranetia.DS.Config.Xml");	
			Name = "Dranetia DS/DVX";
			// Registers LoadLibrary as the loader for the client library.
			RegisterLibraryLoader("Integral.Client.Sources.dll", LoadLibrary);
			_cameras = new Cameras();
			CreateUIPath = "/Dranetia/DigitalSentry/Dsconnex/Create/Page";
		}
		
		/// <summary>
		/// Clones share the same pending-job dictionary and camera helper. This lets a job started
		/// through one instance be found by a progress request handled by another.
		/// </summary>
		public DsconnexController(DsconnexController controller) : base(controller)
		{
			_deviceCreateDictionary = controller._deviceCreateDictionary;
			_cameras = controller._cameras;
		}
		
		public override object Clone()
		{
			return new DsconnexController(this);
		}
		
		#region Discovery
		/// <summary>
		/// Retries reading the stored devices until it succeeds, sleeping LoginRetryDelay seconds
		/// between tries, so discovery blocks while the store is unreachable. Null or empty data
		/// adds nothing; otherwise each stored device is added to DeviceContainer.
		/// </summary>
		public override void BeginDiscoverDevices()
		{
			List<DranetiaDSDevice> deviceList = null;
			while(true)
			{
				try
				{
					deviceList = GetPersistentData<List<DranetiaDSDevice>>();
				}
				catch(System.Exception e)
				{
					var delay = LoginRetryDelay;
					Logfile.ErrorFormat("Error retrieving configuration from database.  Trying again in {0} seconds. Error: {1}", delay, e.Message);
					// The delay is in seconds; for example, 30 becomes a 30000 ms sleep.
					Thread.Sleep(delay * 1000);
					continue;
				}
				break;
			}	

			if(deviceList == null || deviceList.Count == 0)
				return;

			foreach(DranetiaDSDevice lDevice in deviceList)
				DeviceContainer.Devices.Add(lDevice);
			
		}

		public override void EndDiscoverDevices()
		{
		}
		#endregion
		
		#region ConfigPages
		public string GetDsconnexRadl()
		{
			return GetRadl();
		}
		
		public string GetDsconnexConfigPage()
		{
			return GetConfigurationPage<DSConneXContract>();
		}
		
		/// <summary>
		/// Builds the config page from the device named by the id in the query string.
		/// Deserializing happens outside the try, so bad query text throws to the caller. A failed
		/// lookup or render is logged and answered with the base class 404 text.
		/// </summary>
		public string OldGetDsconnexConfigPage()
		{
			var lDeviceId = _serializer.Deserialize<DeviceIdContract>(Request.QueryString.ToString(true), SerializeFormat.Json);
			try
			{
				DranetiaDSDevice lDevice = GetDeviceFromId(lDeviceId);
				DSConneXContract lContract = new DSConneXContract(lDevice);
				return lContract.RenderPage();

			}
			catch(System.Exception e)
			{
				Logfile.ErrorFormat("Error retrieving contract for request {0}: {1}", Request.QueryString.ToString(true), e.Message);
			}
			return CustomConfigurationBase<DSConneXContract, DranetiaDSDevice>.HttpError404;
		}
		
		/// <summary>
		/// Renders a blank form in Create mode, using the contract's default port and credentials.
		/// </summary>
		public string GetDsconnexCreatePage()
		{
			DSConneXContract lContract = new DSConneXContract(RenderMode.Create);
			return lContract.RenderPage();
		}
		
		/// <summary>
		/// Runs on the worker thread started by PostDsconnexCreate. The argument must be the job's
		/// container; anything else returns at once. The job reports back only through the
		/// container: Success once the device is stored, otherwise ErrorText on the form contract.
		/// </summary>
		private void ConnectToDSDeviceToCreate(object o)
		{
			CreatePendingContractContainer<DSConneXContract> lContainer = o as CreatePendingContractContainer<DSConneXContract>;
			if(lContainer == null)
				return;

			// The id a new device finally gets comes from the form's IP address, not from the
			// form's Id.
			var lDeviceId = lContainer.DeviceContract.IPAddress.ToDeviceId();
			try
			{
				bool lPreExisting = true;
				// A device found by the form's Id is updated in place; otherwise a new one is
				// built from the form.
				DranetiaDSDevice lDevice = GetDeviceFromId(lContainer.DeviceContract.Id);
				if (lDevice == null)
				{
					lPreExisting = false;
					lDevice = new DranetiaDSDevice(lContainer.DeviceContract);
					lDevice.Name = string.Format("Dranetia DS/DVX ({0})", lDevice.IPAddress);
				}
				
				// The form values overwrite the address, Id, port and credentials for both a found
				// and a new device.
				lDevice.IPAddress = lContainer.DeviceContract.IPAddress;
				lDevice.Id = lContainer.DeviceContract.Id;
				lDevice.Port = Convert.ToInt32(lContainer.DeviceContract.Port);
				lDevice.SetCredentials(new Credentials(lContainer.DeviceContract.Username, lContainer.DeviceContract.Password));

				Cameras cams = new Cameras();
				CamerasFormData data = new CamerasFormData();
				
				
				data.DeviceId = lContainer.DeviceContract.IPAddress.ToDeviceId();
				// Camera names are read on port 18772 whatever Port the user entered.
				data.Port = 18772;
				data.Username = lContainer.DeviceContract.Username;
				data.Password = lContainer.DeviceContract.Password;
				
				// A result with zero camera names counts as a failed connection: nothing is stored
				// and ErrorText asks the user to check the entries.
				var lCameraNames = cams.GetCameraNames(lDevice, data);
				if(lCameraNames.Count > 0)
				{
					var config = new IOConfiguration(lCameraNames);
					lDevice.DeviceConfiguration = new DeviceConfiguration(null, config, _configPageUri);	
					// An existing device is removed and then added back, so DeviceContainer holds
					// it once with the new configuration. A new device gets the address-derived id
					// before it is added.
					if(lPreExisting)
						DeviceContainer.Devices.Remove(lDevice);
					else
						lDevice.Id = lDeviceId;
					
					DeviceContainer.Devices.Add(lDevice);	
				
					lContainer.Success = true;
					// The whole device list is saved; BeginDiscoverDevices reads this list back on
					// the next start.
					SetPersistentData(DeviceContainer.Devices);

				}
				else
				{
					lContainer.DeviceContract.ErrorText = "Failed to connect to system.  Please verify that the information you entered is correct:";
				}
				
			}
			catch(Exception e)
			{
				// Any exception, including a non-numeric port in Convert.ToInt32, is reported
				// through ErrorText and leaves Success unset.
				lContainer.DeviceContract.ErrorText = "Failed to connect: " + e.Message;
			}
		}		

		/// <summary>
		/// Polled by the pending page and finds the job by PendingDeviceId. A running job
		/// re-renders the pending page. A finished, successful job is removed and answered with the
		/// completion page. A finished, failed job renders the form again with its ErrorText and
		/// stays in the dictionary.
		/// </summary>
		public string PostDsconnexCreateProgress()
		{
			var lDeviceId = string.Empty;
			try
			{
				var formData = Request.Form.ToString(true);
				var contract = _serializer.Deserialize<CreatePendingContract>(formData, SerializeFormat.Json);
				lDeviceId = contract.PendingDeviceId;
			
				if (_deviceCreateDictionary.ContainsKey(lDeviceId))
				{
					CreatePendingContractContainer<DSConneXContract> lContainer = _deviceCreateDictionary[lDeviceId];
					if(!lContainer.Thread.IsAlive)
					{
						if(lContainer.Success) //thread is dead
						{
							// The entry is removed before rendering, so a repeated poll after
							// success gets the "Error obtaining create data" text. A Create value
							// of "1" selects the Create completion page; any other value selects
							// Modify.
							_deviceCreateDictionary.Remove(lDeviceId);

							//Complete connection!
							return lContainer.DeviceContract.RenderConfigCompletetPage(lContainer.DeviceContract.Create == "1" ? RenderMode.Create : RenderMode.Modify);
						}
						return lContainer.DeviceContract.RenderPage();
					}
					return lContainer.PendingContract.RenderPage();
				} 
				else 
				{
					return "Error obtaining create data";
				}
			}
			catch
			{
				// On any exception the entry for lDeviceId is dropped; Remove does nothing when no
				// entry has that key.
				_deviceCreateDictionary.Remove(lDeviceId);
				return "Error processing progress page";
			}
		}

		/// <summary>
		/// The progress count comes from the posted form and is incremented before each render.
		/// Once it exceeds 30, or the job's thread has ended, the form is rendered instead, with a
		/// timeout message in the first case. A successful job is removed from the dictionary. An
		/// unknown id simply increments and re-renders.
		/// </summary>
		public string OldPostDsconnexCreateProgress()
		{

			try
			{
				var formData = Request.Form.ToString(true);
				var contract = _serializer.Deserialize<DSConneXCreatingContract>(formData, SerializeFormat.Json);
				if (_deviceCreateDictionary.ContainsKey(contract.DeviceId))
				{
					CreatePendingContractContainer<DSConneXContract> lContainer = _deviceCreateDictionary[contract.DeviceId];
					if(!lContainer.Thread.IsAlive || contract.GetProgress() > 30)
					{
						//thread is dead
						if(lContainer.Success)
							_deviceCreateDictionary.Remove(contract.DeviceId);
						
						if(contract.GetProgress() > 30)
							lContainer.DeviceContract.ErrorText = "Connecting to DigitalSENTRY System timed out. Please ensure system is running properly and try again";

						return lContainer.DeviceContract.RenderPage();
					}
				}
				contract.IncrementProgress();
				return contract.RenderPage();
			}
			catch
			{
				return "Error processing progress page";
			}
		}		
		
		/// <summary>
		/// Validates the posted form. On success it builds a pending page with a RefreshRate of
		/// 5000 that points at the progress URI, starts the connect thread and records the job
		/// under the address-derived id. If validation fails, the form is rendered again with its
		/// flags and message.
		/// </summary>
		public string PostDsconnexCreate()
		{
			try
			{
				
				var formData = Request.Form.ToString(true);
				var contract  = _serializer.Deserialize<DSConneXContract>(formData, SerializeFormat.Json);

				if (contract.Validate())
				{
					var id = contract.IPAddress.ToDeviceId();
					var lPendingContract = new CreatePendingContract(RenderMode.Create);
					lPendingContract.PendingDeviceId = id;
					lPendingContract.RefreshRate = 5000;
					lPendingContract.ProgressMessage = string.Format("Connecting to {0}.  Please wait...", contract.IPAddress);
					lPendingContract.ProgressMethod = _progressPageUri;
					lPendingContract.BackgroundColor = "#CCCCCC";
					// The watermark is optional; if the image fails to load, it stays unset and
					// the page still renders.
					try
					{
						lPendingContract.Watermark = lPendingContract.ImageToBase64(this, "configWatermark.png", "png", "css");
					}
					catch{}

					Thread thread = new Thread(new ParameterizedThreadStart(ConnectToDSDeviceToCreate));

					CreatePendingContractContainer<DSConneXContract> lContainer = new CreatePendingContractContainer<DSConneXContract>()
					{
						DeviceContract = contract,
						PendingContract = lPendingContract,
						Thread = thread
					};
					thread.Start(lContainer);
					
					try
					{
						// Dictionary.Add throws on a duplicate key, which means a create is
						// already pending for the same address. In that case the older job's
						// thread is aborted and, after a one-second wait, replaced by the new job.
						_deviceCreateDictionary.Add(id, lContainer);
					}
					catch
					{
						var lPreviousContainer = _deviceCreateDictionary[id];
						lPreviousContainer.Thread.Abort();
						Thread.Sleep(1000);
						_deviceCreateDictionary.Remove(id);
						_deviceCreateDictionary.Add(id,lContainer);
					}
					
					// Create mode is used when the form's Id names no known device, and Modify
					// mode otherwise.
					return lPendingContract.RenderPage(GetDeviceFromId(contract.Id) == null ? RenderMode.Create : RenderMode.Modify);
				}
				Logfile.DebugFormat("Validation failed on device {0}: {1}", contract.IPAddress, contract.ErrorText);
				return contract.RenderPage();

			}
			catch(Exception e)
			{
				Logfile.ErrorFormat("Error Creating new Dranetia System: {0}", e.Message);
			}

			// Reached only after an exception in the outer try; the exception text is logged, not
			// returned.
			return "Error creating new Dranetia System: ";
		}
		
		#endregion
		
		/// <summary>
		/// Searches DeviceContainer linearly for an exact string match on IPAddress.
		/// </summary>
		private bool DeviceWithHostnameAlreadyExists(string ipaddress)
		{
			foreach(DeviceInstance<DranetiaDSDevice> d in  DeviceContainer.Devices) 
			{
				if(d.IPAddress == ipaddress)
					return true;
			}
			return false;
		}
		
		#region RADL 
      [RealizedArgument(0, "Start Value (when acquiring names using paging)", "start", false, false, "The device number that represents the first device in a paged list.  Default is zero.", null)]
      [RealizedArgument(0, "Page Size", "pagesize", false, false, "Specify the number of devices you want returned in each call.  Default is 100.", null)]
      [RadlMethod(0, "Get a list of all discovered device instance names and their respective Ids")]
      public string GetDsconnexInstancesNames()
      {
         // Passes this method's reflection info to the base, which builds the names list.
         return GetDevicesInstancesNames(MethodBase.GetCurrentMethod());
      }

      [RealizedArgument(1, "Start Value (when acquiring names using paging)", "start", false, false, "The device number that represents the first device in a paged list.  Default is zero.", null)]
      [RealizedArgument(1, "Page Size", "pagesize", false, false, "Specify the number of devices you want returned in each call.  Default is 100.", null)]
      [RealizedArgument(1, "Device Instance Id", "deviceid", true, false, "The Id of the device instance returned from GetInstancesNames", null)]
      [RadlMethod(1, "Get a list of the device's input names and output names, along with their respective Ids")]
      public string GetDsconnexInstancesConfiguration()
      {
			// Missing request credentials fall back to admin/admin, the same defaults the blank
			// form uses.
			var creds = GetCredentials(Request);
			if(string.IsNullOrEmpty(creds.Username))
				creds.Username = "admin";
			if(string.IsNullOrEmpty(creds.Password))
				creds.Password = "admin";
			
			try
			{
				// Refreshes every device's camera list before answering. A device that throws
				// stops the loop and leaves later devices with their previous configuration, but
				// the response is still built.
				foreach(DranetiaDSDevice dev in DeviceContainer.Devices)
				{
					CamerasFormData data = new CamerasFormData(dev.IPAddress, 18772,creds.Username, creds.Password);
					DeviceConfiguration config = new DeviceConfiguration(null, new IOConfiguration(_cameras.GetCameraNames(dev, data)), _configPageUri);
					dev.DeviceConfiguration = config;
				}
			}
			catch(Exception e)
			{
				Logfile.ErrorFormat("Exception reading config file: {0}", e.Message);
			}
			
			return GetDevicesInstancesConfiguration();
      }

      [RadlMethod(2, "Get detailed list of all Cameras")]
      [RealizedArgument(2, "Password", "endurapassword", true, false, "A valid password on the DigitalSentry server", null)]
      [RealizedArgument(2, "Username", "endurauser", true, false, "A valid username on the DigitalSentry server", null)]
      [UnrealizedArgument(2, "Device Instance", "deviceId", true, false, "The Device ID, which represents the IP Address of the server whose camera(s) you wish to modify",
                          "/devices/names/values?deviceId={DeviceInstance}&start=0&pagesize=100&format=json")]
      [RealizedArgument(2, "Port", "port", false, false, "Port number of the DigitalSentry server", null)]
      public string GetDsconnexCameras()
      {
			
			// The output format defaults to json when the query value is empty.
			string format = String.IsNullOrEmpty(Request.QueryString["format"].Value) ? "json" : Request.QueryString["format"].Value;
			var formData = Request.QueryString.ToString(true);
			// The query string is deserialized as JSON into the camera form data. Its DeviceId
			// selects the device, and the helper builds the camera list in the chosen format.
			var data = _serializer.Deserialize<CamerasFormData>(formData, SerializeFormat.Json); 
			DranetiaDSDevice dev = GetDeviceFromId(data.DeviceId);
			return _cameras.GetCamerasNamesValues(dev, data, format);
		
      }

      /// <summary>
      /// These attributes describe two methods, indexes 3 and 4, on this one endpoint. Their fixed
      /// Recording=true or Recording=false argument decides which branch below runs.
      /// </summary>
      [FixedArgument(3, "Recording=true")]
      [UnrealizedArgument(4, "Camera Name", "cameraIds", true, true, "The name of the camera(s) you wish to enable recording",
                        "/devices/cameras/names/values?deviceId={DeviceInstance}&start=0&pagesize=100&format=json")]
      [FixedArgument(4, "Recording=false")]
      [RadlMethod(4, "Stop Recording on one or more cameras")]
      [UnrealizedArgument(4, "Device Instance", "deviceId", true, false, "The Device ID, which represents the IP Address of the server whose camera(s) you wish to modify",
                          "/devices/names/values?deviceId={DeviceInstance}&start=0&pagesize=100&format=json")]
      [RealizedArgument(4, "Port", "port", false, false, "Port number of the DigitalSentry server", null)]
      [RealizedArgument(3, "Recording Speed", "speed", false, false, "Optionally specify how slow or fast a framerate you wish to record", "GetRecordSpeedValues")]
      [RadlMethod(3, "Start Recording on one or more cameras")]
      [UnrealizedArgument(3, "Device Instance", "deviceId", true, false, "The Device ID, which represents the IP Address of the server whose camera(s) you wish to modify",
                          "/devices/names/values?deviceId={DeviceInstance}&start=0&pagesize=100&format=json")]
      [RealizedArgument(3, "Port", "port", false, false, "Port number of the DigitalSentry server", null)]
      [RealizedArgument(3, "Record as Alarm", "alarmed", false, false, "Set to true if you want recording to be an alarm", "GetTrueFalse")]
      [UnrealizedArgument(3, "Camera Name", "cameraIds", true, true, "The name of the camera(s) you wish to enable recording",
                        "/devices/cameras/names/values?deviceId={DeviceInstance}&start=0&pagesize=100&format=json")]
      [RealizedArgument(3, "Record as Alarm", "alarmed", false, false, "Set to true if you want recording to be an alarm", "GetTrueFalse")]
      [RealizedArgument(3, "Duration", "duration", false, false, "Optionally provide the number of seconds you wish recording to be enabled", null)]
      [RealizedArgument(3, "Pre-Alarm", "prealarm", false, false, "Optionally provide the number of seconds you wish to record prior to the event occurrence", null)]
      [RealizedArgument(3, "Post-Alarm", "postalarm", false, false, "Optionally provide the number of seconds you wish to record after the event ends", null)]
      [RealizedArgument(3, "Text Overlay", "overlay", false, false, "Optionally provide a text string that serves as text overlay on the video", null)]
      [RealizedArgument(3, "Delay Recording", "delay", false, false, "Optionally specify the number of seconds to delay the start of recording", null)]
      public string PutDsconnexCameras()
      {
         
		 var formData = Request.Form.ToString(true);
		 var data = _serializer.Deserialize<CamerasFormData>(formData, SerializeFormat.Json);
			
		 var format = String.IsNullOrEmpty(Request.Form["format"].Value) ? "json" : Request.Form["format"].Value;
			
		 DranetiaDSDevice dev = GetDeviceFromId(data.DeviceId);
			
			data.Overlay = DSConneXExtensions.SpaceIt(data.Overlay);

		 // Recording selects start or stop; both calls get the same device, form data and format.
		 if(data.Recording)
		 	return _cameras.StartRecording(dev, data, format);
		 return _cameras.StopRecording(dev, data, format);
      }

      /// <summary>
      /// POST and DELETE on cameras return a failure result with an empty Guid and a
      /// not-implemented message, in the requested format.
      /// </summary>
      public string PostDsconnexCameras()
      {
         var format = String.IsNullOrEmpty(Request.Form["format"].Value) ? "json" : Request.Form["format"].Value;
         return (new CamerasReturnData(false, Guid.Empty, "PostCameras Not Implemented")).ToString(format);
      }

      public string DeleteDsconnexCameras()
      {
         var format = String.IsNullOrEmpty(Request.QueryString["format"].Value) ? "json" : Request.QueryString["format"].Value;
         return (new CamerasReturnData(false, Guid.Empty, "DeleteCameras Not Implemented")).ToString(format);
      }

      /// <summary>
      /// Choices for the Recording Speed argument, which names this method in its attribute. The
      /// last choice's value differs from its label.
      /// </summary>
      public List<NameValuePair> GetRecordSpeedValues()
      {
			return new List<NameValuePair>()
			{
               new NameValuePair("Slow", "slow"),
               new NameValuePair("Medium", "medium"),
               new NameValuePair("Fast", "fast"),
               new NameValuePair("Fastest", "alarmboost")
			};
      }
		#endregion
		
		#region Library Loading
		/// <summary>
		/// The loader registered in the constructor. An empty path from FindAssembly makes
		/// Assembly.LoadFrom throw.
		/// </summary>
		public Assembly LoadLibrary(string lib) 
		{
			return Assembly.LoadFrom(FindAssembly(lib));
		}
		#endregion

		#region ToolingMethods
		
		/// <summary>
		/// Looks first in the configured VideoSDKFolder, then on each drive in turn under four
		/// fixed install folders, in the order below, and returns the first existing file. For
		/// example, with no config entry and the file only on D:, all four folders on C: are
		/// checked before D:. Returns an empty string when nothing is found.
		/// </summary>
		private string FindAssembly(string name)
		{

			var path = DeviceConfiguration["VideoSDKFolder"];
			var rval = string.Empty;
			if(!string.IsNullOrEmpty(path))
			{
				rval = System.IO.Path.Combine(path, name);
				if(System.IO.File.Exists(rval))
				{
					Logfile.DebugFormat("Found Integral.Client.Sources.dll at {0}", rval);
					return rval;
				}
			}

			foreach (var drive in DriveInfo.GetDrives()) {
				// RootDirectory.FullName ends with a separator, such as C:\, so the format gives
				// C:\Program Files\... directly.
				rval = System.IO.Path.Combine(string.Format(@"{0}Program Files\Dranetia\VideoSDK\build\bin", drive.RootDirectory.FullName), name);
				if(System.IO.File.Exists(rval))
				{
					Logfile.DebugFormat("Found Integral.Client.Sources.dll at {0}", rval);
					return rval;
				}

				rval = System.IO.Path.Combine(string.Format(@"{0}Program Files (x86)\Dranetia\VideoSDK\build\bin", drive.RootDirectory.FullName), name);
				if(System.IO.File.Exists(rval))
				{
					Logfile.DebugFormat("Found Integral.Client.Sources.dll at {0}", rval);
					return rval;
				}

				rval = System.IO.Path.Combine(string.Format(@"{0}Program Files\Dranetia\ControlPoint", drive.RootDirectory.FullName), name);
				if(System.IO.File.Exists(rval))
				{
					Logfile.DebugFormat("Found Integral.Client.Sources.dll at {0}", rval);
					return rval;
				}

				rval = System.IO.Path.Combine(string.Format(@"{0}Program Files (x86)\Dranetia\ControlPoint", drive.RootDirectory.FullName), name);
				if(System.IO.File.Exists(rval))
				{
					Logfile.DebugFormat("Found Integral.Client.Sources.dll at {0}", rval);
					return rval;
				}

			}
			Logfile.ErrorFormat("Failed to find Integral.Client.Sources.dll anywhere. Please modify the Dranetia.DS.Config.Xml file and add a 'VideoSDKFolder' attribute that points to the file.");
			return string.Empty;
		}
		#endregion
	}
}

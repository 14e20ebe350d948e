/*
 * Starts and stops recording on a networked DVR recorder and lists its cameras. GetCameraNames,
 * GetCamerasNamesValues and StartRecording get their recorder from FindServer, which returns a
 * cached DigitalSentryServer for the host or else runs Connect and caches the result. The listing
 * methods expand each PTZ camera into four preset entries, and StartRecording and StopRecording
 * accept those name or id strings back. StartRecording calls the requested presets, starts
 * recording under a new Guid and keeps a CamerasList entry in _cameras. StopRecording finds that
 * entry again by comparing camera sets and stops recording with its Guid. A failed start clears
 * the whole server cache so the next call reconnects, and each start that reaches the recorder
 * first drops entries older than two hours.
 */
using Infinias.EAC.RuleAction.Discovery;
using System;
using System.Collections.Generic;
using System.Linq;
using Infinias.EAC.WebSerializer;
using Integral.Client.Sources;
using log4net;

namespace Dranetia.DigitalSentry
{
    /// <summary>
    /// Camera Class for DS/HVA
    /// Title:  Gathers and records camera information
    /// </summary>
    public class Cameras
    {
        /// <summary>
        /// Holds one entry for each recording request that has started and has not yet been
        /// stopped, failed or purged. StopRecording finds its Guid here, and RemoveOrphanedGuids
        /// drops entries older than two hours.
        /// </summary>
        List<CamerasList> _cameras;
        /// <summary>
        /// Reused list that GetCameraNames clears, refills and returns by reference, so a list a
        /// caller holds changes on the next successful call.
        /// </summary>
        List<NameValuePair> _cameraNames;
        /// <summary>
        /// Cache of opened systems and recorders keyed by host. FindServer reads it and adds to it;
        /// Disconnect nulls entries and removes them.
        /// </summary>
        List<DigitalSentryServer> _servers;
        
        // Serializer
        WebSerializer _serializer;
        // Logging
        ILog _logger;
        /// <summary>
        /// Written by GetCameraNames, which passes this field straight to FindServer as its out
        /// argument.
        /// </summary>
        string _errorMessage;

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Cameras()
        {
            _serializer = new WebSerializer();
            _cameras = new List<CamerasList>();
            _cameraNames = new List<NameValuePair>();
            _servers = new List<DigitalSentryServer>();

            // The logger is named after the runtime type name.
            _logger = LogManager.GetLogger(GetType().Name);
        }

        #region Methods

        /// <summary>
        /// Gets the Camera Names and Camera Ids to fill the local Lists
        /// </summary>
        /// <param name="device">The DranetiaDSDevice</param>
        /// <param name="input">The Cameras Web Input Object</param>
        /// <returns></returns>
        public List<NameValuePair> GetCameraNames(DranetiaDSDevice device, CamerasFormData input)
        {
            ErrorMessage = String.Empty;
            IDVRSystem system;
            IRecorder recorder;

            // Finds or Creates a System
            if (!FindServer(device, input, out system, out recorder, out _errorMessage))
            {
                // On failure no names are returned, and ErrorMessage holds the reason through the
                // out argument.
                return new List<NameValuePair>();
            }

            // The list is cleared only after a successful lookup, so a failed call leaves the
            // previous names in the field but returns a new empty list.
            _cameraNames.Clear();

            string cameraName;
            string cameraId;
            foreach (ICamera camera in recorder.Cameras)
            {
                if (camera.PTZControl != null)
                {
                    // A PTZ camera yields four entries, one per preset. Camera "Lobby" numbered 3
                    // gives "Lobby PTZ:1" through "Lobby PTZ:4", with ids "3:1" through "3:4".
                    for (int i = 1; i <= 4; i++)
                    {
                        cameraName = String.Format("{0} PTZ:{1}", camera.Name, i);
                        cameraId = String.Format("{0}:{1}", camera.Number, i);

                        _cameraNames.Add(new NameValuePair(cameraName, cameraId));
                    }
                }
                else
                {
                    // A camera without PTZ yields one entry: its plain name and its number as
                    // text, such as "Gate" and "5".
                    _cameraNames.Add(new NameValuePair(camera.Name, camera.Number.ToString()));
                }
            }


            // Returns the shared field itself, not a copy.
            return _cameraNames;
        }

        /// <summary>
        /// Gets the camera namevalues to be sent back to the remote browser
        /// </summary>
        /// <param name="device">The DranetiaDSDevice</param>
        /// <param name="input">The Input Object</param>
        /// <param name="format">XML or JSON</param>
        /// <returns></returns>
        public string GetCamerasNamesValues(DranetiaDSDevice device, CamerasFormData input, string format)
        {
            IDVRSystem system;
            IRecorder recorder;
            String errorMsg = String.Empty;

            if (!FindServer(device, input, out system, out recorder, out errorMsg))
            {
                // On failure the reply is a CamerasReturnData with Guid.Empty and the connection
                // message, serialized in the requested format.
                return new CamerasReturnData(false, Guid.Empty, errorMsg).ToString(format);
            }

            // Builds a fresh list, so, unlike GetCameraNames, this method leaves _cameraNames
            // untouched.
            List<NameValuePair> namevalues = new List<NameValuePair>();

            string cameraName;
            string cameraId;

            foreach (ICamera camera in recorder.Cameras)
            {
                if (camera.PTZControl != null)
                {
                    for (int i = 1; i <= 4; i++)
                    {
                        cameraName = String.Format("{0} PTZ:{1}", camera.Name, i);
                        cameraId = String.Format("{0}:{1}", camera.Number, i);

                        namevalues.Add(new NameValuePair(cameraName, cameraId));
                    }
                }
                else
                {
                    namevalues.Add(new NameValuePair(camera.Name, camera.Number.ToString()));
                }
            }


            // Wraps the pairs with an empty string and serializes them as XML or JSON, according
            // to format.
            return _serializer.Serialize(new RealizedArgumentValues<NameValuePair>(namevalues, String.Empty), format);
        }

        /// <summary>
        /// Starts recording on the specified cameras
        /// </summary>
        /// <param name="device">The DranetiaDSDevice</param>
        /// <param name="data">The Input Object</param>
        /// <param name="format">XML or JSON</param>
        /// <returns></returns>
        public string StartRecording(DranetiaDSDevice device, CamerasFormData data, string format)
        {
            IDVRSystem system;
            IRecorder recorder;
            string errorMsg = String.Empty;

            if (!FindServer(device, data, out system, out recorder, out errorMsg))
            {
                _logger.Error(errorMsg);
                return new CamerasReturnData(false, Guid.Empty, errorMsg).ToString(format);
            }

            // The Guid is made before any camera is checked. It is returned only when the recorder
            // accepts the request.
            Guid guid = Guid.NewGuid();

            RecordCameraInfo recordInfo = new RecordCameraInfo();

            // Can hold the same camera more than once, when names and ids both select it or when
            // several presets of one camera are requested.
            List<ICamera> validCameras = new List<ICamera>();

            foreach (string camera in data.CameraNames)
            {
                // A requested name matches the recorder camera of that name, or its " PTZ:n" form,
                // so "Lobby PTZ:2" selects the camera named "Lobby" and "Lobby East" does not.
                ICamera foundCamera = recorder.Cameras.FirstOrDefault(t => camera == t.Name || camera.StartsWith(t.Name + " PTZ:"));

                if (foundCamera != null)
                {
                    validCameras.Add(foundCamera);

                    try
                    {
                        // The preset is the second part after splitting on ':'. For "Lobby PTZ:2"
                        // that is "2", so preset 2 is called. A plain name such as "Lobby" has no
                        // second part, so the index throws; the catch logs it, and the camera
                        // stays in validCameras and is still recorded.
                        IStreamRenderInfo render = foundCamera.Render(null);

                        int preset = Convert.ToInt32(camera.Split(new char[] { ':' })[1]);
                        render.PTZControl.PresetCall(preset);
                    }
                    catch(Exception x)
                    {
                        _logger.ErrorFormat("Error calling PTZ Preset on Camera {0} ({1}): {2}", foundCamera.Name, foundCamera.Number, x.Message);
                    }
                }
            }

            foreach (string camera in data.CameraIds)
            {
                // Ids match the same way, so "3:2" selects camera number 3 and calls preset 2, and
                // "31" does not select camera 3.
                ICamera foundCamera = recorder.Cameras.FirstOrDefault(t => camera == t.Number.ToString() || camera.StartsWith(t.Number + ":"));

                if (foundCamera != null)
                {
                    validCameras.Add(foundCamera);

                    try
                    {
                        // Same preset step for ids. "3:2" calls preset 2 on camera 3; "3" throws
                        // into the catch and is logged, and camera 3 is still recorded.
                        IStreamRenderInfo render = foundCamera.Render(null);

                        int preset = Convert.ToInt32(camera.Split(new char[] { ':' })[1]);
                        render.PTZControl.PresetCall(preset);
                    }
                    catch (Exception x)
                    {
                        _logger.ErrorFormat("Error calling PTZ Preset on Camera {0} ({1}): {2}", foundCamera.Name, foundCamera.Number, x.Message);
                    }
                }
            }

            // Reached when no string in either list matched a recorder camera, including when both
            // lists are empty.
            if (validCameras.Count == 0)
            {
                errorMsg = "Found no valid Cameras from the provided camera list";
                _logger.Error(errorMsg);
                return new CamerasReturnData(false, Guid.Empty, errorMsg).ToString(format);
            }

            

            recordInfo.Cameras.AddRange(validCameras);
            recordInfo.Alarmed = data.Alarmed;
            // Each setting is a whole number of seconds put into TimeSpan(0, 0, s). A Delay of 30
            // gives 30 seconds, and a Duration of 90 gives 1 minute 30 seconds. PreAlarm and
            // PostAlarm are converted the same way.
            recordInfo.BeginRecordDelay = new TimeSpan(0, 0, data.Delay);            
            // A null or empty Overlay gives an empty description, and the overlay is shown only
            // when text is present.
            recordInfo.Description = string.IsNullOrEmpty(data.Overlay) ? "" : data.Overlay;
            recordInfo.ShowDescriptionAsOverlay = !string.IsNullOrEmpty(data.Overlay);
            recordInfo.Duration = new TimeSpan(0, 0, data.Duration);
            recordInfo.Speed = RecordSpeed.Seconds1;
            recordInfo.PreAlarm = new TimeSpan(0, 0, data.PreAlarm);
            recordInfo.PostAlarm = new TimeSpan(0, 0, data.PostAlarm);

            // A return code of 0 means success. Any other code is handled after the entry has been
            // stored.
            int ret = recorder.StartRecording(guid, recordInfo);

            // Every time we start recording, we get rid of orphaned Guids
            RemoveOrphanedGuids(2.0);

            // The entry keeps the names when any names were sent, and otherwise the ids, never
            // both. StopRecording must therefore be sent the same kind and set of strings.
            if (data.CameraNames.Count > 0)
            {
                // The strings are parsed into name and preset so that StopRecording can compare
                // requests by camera name alone.
                List<CameraNameWithPTZ> cams = ConvertCameraNamesToCamerasWithPTZ(data.CameraNames);

                _cameras.Add(new CamerasList()
                {
                    Time = DateTime.UtcNow,
                    Guid = guid,
                    Source = recorder,
                    CameraNames = cams
                });
            }
            else if (data.CameraIds.Count > 0)
            {
                // The ids are parsed into number and preset so that StopRecording can compare
                // requests by camera number alone.
                List<CameraNumberWithPTZ> cams = ConvertCameraNumbersToCamerasWithPTZ(data.CameraIds);

                _cameras.Add(new CamerasList()
                {
                    Time = DateTime.UtcNow,
                    Guid = guid,
                    Source = recorder,
                    CameraIds = cams
                });
            }
            else
            {
                return new CamerasReturnData(false, Guid.Empty, errorMsg).ToString(format);
            }

            // A nonzero code from the recorder fails the request and drops it from _cameras again.
            if (ret != 0)
            {
                errorMsg = String.Format("StartRecording Error on Server {0}:{1}: {2}.  Disconnecting and Reconnecting",
                    data.DeviceId.ToIPAddress(), data.Port, ret);

                _logger.Error(errorMsg);

                _cameras.RemoveAll(t => t.Guid == guid);
                // Clearing the Guid makes the failure reply carry Guid.Empty.
                guid = Guid.Empty;

                // Problem recording, get rid of old systems and flag reconnection
                Disconnect(null);
            }

            // Success follows ret, and errorMsg is empty when ret is 0.
            return new CamerasReturnData(ret == 0, guid, errorMsg).ToString(format);
        }

        /// <summary>
        /// Convert Camera Names into Local Camera Names and PTZ Presets
        /// </summary>
        /// <param name="cameraNames">List of Camera Names</param>
        /// <returns></returns>
        List<CameraNameWithPTZ> ConvertCameraNamesToCamerasWithPTZ(List<string> cameraNames)
        {
            List<CameraNameWithPTZ> ret = new List<CameraNameWithPTZ>();

            // One parsed item for each input string, in the same order; duplicates are kept.
            foreach (string name in cameraNames)
            {
                ret.Add(new CameraNameWithPTZ(name));
            }

            return ret;
        }

        /// <summary>
        /// Convert Camera Numbers into Local Camera Numbers and PTZ Presets
        /// </summary>
        /// <param name="cameraNumbers">List of Camera Numbers</param>
        /// <returns></returns>
        List<CameraNumberWithPTZ> ConvertCameraNumbersToCamerasWithPTZ(List<string> cameraNumbers)
        {
            List<CameraNumberWithPTZ> ret = new List<CameraNumberWithPTZ>();

            // One parsed item for each input string, in the same order. A string that is not an
            // integer, such as "Gate", throws out of the constructor.
            foreach (string number in cameraNumbers)
            {
                ret.Add(new CameraNumberWithPTZ(number));
            }

            return ret;
        }

        /// <summary>
        /// Stop Recording
        /// </summary>
        /// <param name="device">Device information</param>
        /// <param name="data">Cameras Form Input</param>
        /// <param name="format">JSON or XML</param>
        /// <returns></returns>
        public string StopRecording(DranetiaDSDevice device, CamerasFormData data, string format)
        {
            // Takes the first _cameras entry whose camera set equals the request's set, removes
            // it, and stops recording on the recorder stored with that entry.
            Guid guid = Guid.Empty;

            CamerasList camList = null;

            foreach (CamerasList cams in _cameras)
            {
                // Gets the Guid
                if (data.CameraNames.Count > 0)
                {
                    // The probe entry has only names, and its CameraIds is null, so it matches
                    // only entries started by name. The comparison ignores order and presets, so
                    // "Lobby PTZ:2" matches a request started with "Lobby PTZ:1".
                    if (!cams.Equals(new CamerasList() { CameraNames = ConvertCameraNamesToCamerasWithPTZ(data.CameraNames) }))
                    {
                        continue;
                    }
                    camList = cams;
                    break;
                }
                else if (data.CameraIds.Count > 0)
                {
                    // The probe has only ids, so it matches entries started by id, compared by
                    // camera number alone.
                    if (cams.Equals(new CamerasList() { CameraIds = ConvertCameraNumbersToCamerasWithPTZ(data.CameraIds) }))
                    {
                        camList = cams;
                        break;
                    }
                }
                
            }                

            // Removes the Guid from our current list
            if (camList != null)
            {
                guid = camList.Guid;
                // The entry is forgotten before the recorder is called, so it is gone even if
                // StopRecording on the recorder throws.
                _cameras.Remove(camList);
            }

            // Covers no matching entry, including a request that sends neither names nor ids.
            if (guid == Guid.Empty)
            {
                string errorMsg = String.Format("Error: no record request exists for host '{0}'", data.DeviceId.ToIPAddress());
                return new CamerasReturnData(false, guid, errorMsg).ToString(format);
            }

            // Uses the recorder kept with the entry rather than a fresh lookup, so stopping works
            // after the server cache has been cleared.
            camList.Source.StopRecording(camList.Guid);

            return new CamerasReturnData(true, guid, String.Empty).ToString(format);
        }

        /// <summary>
        /// Returns the cached system and recorder for device.IPAddress, compared
        /// case-insensitively, or connects and caches them. Returns false only when Connect fails,
        /// with Connect's message in errorMsg.
        /// </summary>
        bool FindServer(DranetiaDSDevice device, CamerasFormData data, out IDVRSystem system, out IRecorder recorder, out string errorMsg)
        {

            _logger.DebugFormat("Dranetia.DigitalSentry: Looking for Server {0}:{1} in server cache...", device.IPAddress, device.Port);

            system = null;
            recorder = null;
            errorMsg = string.Empty;

            // See if IP Address is in Sever List
            DigitalSentryServer server = _servers.Find(s => s.Hostname.ToLower() == device.IPAddress.ToLower());

            // If we have a Server System and Recorder in our cache
            if (server != null && server.System != null && server.Recorder != null)
            {
                _logger.DebugFormat("Dranetia.DigitalSentry: Found Server {0}:{1} in server cache.", device.IPAddress, device.Port);

                system = server.System;
                recorder = server.Recorder;
            }
            // Else, Connect() and fill out our cache
            else
            {
                _logger.DebugFormat("Dranetia.DigitalSentry: Server {0}:{1} not in cache.  Adding to cache...", device.IPAddress, device.Port);

                if (!Connect(data, out system, out recorder, out errorMsg))
                {
                    return false;
                }

                // The entry is cached under device.IPAddress, while Connect addressed
                // data.DeviceId converted by ToIPAddress.
                _servers.Add(new DigitalSentryServer(device.IPAddress, system, recorder));
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the system opens, reports Connected, lists at least one recorder
        /// and has a recorder at the device's address. On every false path the system is nulled and
        /// errorMsg is set.
        /// </summary>
        bool Connect(CamerasFormData data, out IDVRSystem system, out IRecorder recorder, out string errorMsg)
        {
            //Clear
            system = null;
            recorder = null;
            errorMsg = string.Empty;

            try
            {
                string ipaddress = data.DeviceId.ToIPAddress();

                _logger.DebugFormat("Dranetia.DigitalSentry: Connecting to Server {0}:{1}...", ipaddress, data.Port);

                // Any exception from creating or opening the system turns into false, with the
                // exception's message in errorMsg.
                system = SystemFactory.FindOrCreateSystem<IDVRSystem>(ipaddress, data.Port, data.Username, data.Password);
                
                system.Open();
            }
            catch (Exception x)
            {
                system = null;
                errorMsg = x.Message;

                _logger.ErrorFormat("Dranetia.DigitalSentry: Error connecting to Server {0}:{1}. Error: {2}", data.DeviceId.ToIPAddress(), data.Port, x.Message);

                return false;
            }

            // A system that is not Connected or lists no recorders is a failed connection.
            if ((system.ConnectionStatus == ConnectionState.Connected) && (system.Recorders.Count > 0))
            {
                // Picks the recorder whose address matches the requested host.
                recorder = system.Recorders.FindByIPAddress(data.DeviceId.ToIPAddress());

                if (recorder == null)
                {
                    // Discards every system the factory holds before reporting failure.
                    SystemFactory.RemoveAllSystems();
                    system = null;
                    errorMsg = String.Format("Error: could not locate IRecorder at host '{0}'", data.DeviceId.ToIPAddress());

                    _logger.ErrorFormat("Dranetia.DigitalSentry: Error connecting to Server {0}:{1}. {2}", data.DeviceId.ToIPAddress(), data.Port, errorMsg);

                    return false;
                }
            }
            else
            {
                system = null;
                errorMsg = String.Format("Error: Server {0}:{1} is not connected or lists no recorders", data.DeviceId.ToIPAddress(), data.Port);

                return false;
            }
            
            return true;
        }

        /// <summary>
        /// With a server, only that entry is nulled and removed. With null, every entry is nulled
        /// and the cache is emptied; StartRecording uses this form.
        /// </summary>
        void Disconnect(DigitalSentryServer server)
        {
            if (server != null)
            {
                server.System = null;
                server.Recorder = null;
                _servers.Remove(server);
            }
            else
            {
                foreach (DigitalSentryServer s in _servers)
                {
                    s.Recorder = null;
                    s.System = null;
                }

                _servers.Clear();
            }           
        }

        /// <summary>
        /// distance is in hours. Entries are collected first and removed afterwards, because
        /// removing from _cameras inside its own foreach would throw InvalidOperationException.
        /// </summary>
        void RemoveOrphanedGuids(double distance)
        {
            List<CamerasList> removeList = new List<CamerasList>();

            foreach (CamerasList cams in _cameras)
            {
                // For example, an entry started at 10:00 UTC with a distance of 2.0 is removed by
                // the first call after 12:00 UTC.
                if(cams.Time.AddHours(distance) < DateTime.UtcNow)
                {                    
                    _logger.DebugFormat("Dranetia.DigitalSentry: Removing orphaned Guid.  Recording initiated {0}", cams.Time);
                    
                    // Tag those that are older than 2 hours
                    removeList.Add(cams); 
                }
            }

            // Remove them
            foreach (CamerasList cams in removeList)
            {
                _cameras.Remove(cams);
            }
        }
        #endregion

    }

    /// <summary>
    /// Contains the PTZ and Name information for the camera
    /// </summary>
    class CameraNameWithPTZ
    {
        /// <summary>
        /// Keeps the unparsed input string.
        /// </summary>
        string _cameraNameWithPtz;

        public string Name { get; set; }
        public int? PTZPreset { get; set; }

        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="cameraNameWithPtz">The string containing the camera name and PTZ preset</param>
        public CameraNameWithPTZ(string cameraNameWithPtz)
        {
            _cameraNameWithPtz = cameraNameWithPtz;

            // "Lobby PTZ:2" splits into "Lobby PTZ" and "2".
            string[] split = cameraNameWithPtz.Split(new char[] { ':' });

            // The test looks for "PTZ:" anywhere in the string. A string without it is taken whole
            // as the name, with no preset.
            if (cameraNameWithPtz.Contains("PTZ:"))
            {
                try
                {
                    // Drops the last four characters, " PTZ", so "Lobby PTZ" becomes "Lobby".
                    Name = split[0].Substring(0, split[0].Length - 4);
                }
                catch
                {
                    // When the first part is shorter than four characters, as with "PTZ:1" (first
                    // part "PTZ"), Substring throws and the whole string becomes the name.
                    Name = cameraNameWithPtz;
                }

                try
                {
                    PTZPreset = Convert.ToInt32(split[1]);
                }
                catch
                {
                    // A non-numeric preset, as in "Lobby PTZ:x", leaves the preset null.
                    PTZPreset = null;
                }
            }
            else
            {
                Name = cameraNameWithPtz;
                PTZPreset = null;
            }
        }

        /// <summary>
        /// Converting to string yields only the name, without the preset.
        /// </summary>
        public static implicit operator string(CameraNameWithPTZ c)
        {
            return c.Name;
        }
    }

    /// <summary>
    /// Contains the PTZ and Number information for the camera
    /// </summary>
    class CameraNumberWithPTZ
    {
        string _cameraNumberWithPtz;

        public int? Number { get; set; }
        public int? PTZPreset { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cameraNumberWithPtz">The string containing the camera number and PTZ preset</param>
        public CameraNumberWithPTZ(string cameraNumberWithPtz)
        {
            _cameraNumberWithPtz = cameraNumberWithPtz;

            string[] split = cameraNumberWithPtz.Split(new char[] { ':' });
            // "3:2" gives Number 3 and PTZPreset 2.
            if (cameraNumberWithPtz.Contains(":"))
            {
                try
                {
                    Number = Convert.ToInt32(split[0]);
                }
                catch
                {
                    Number = Convert.ToInt32(cameraNumberWithPtz);
                }

                try
                {
                    PTZPreset = Convert.ToInt32(split[1]);
                }
                catch
                {
                    // An empty or non-numeric preset, as in "3:", makes Convert.ToInt32 throw
                    // FormatException and leaves the preset null.
                    PTZPreset = null;
                }
            }
            else
            {
                // Text that is not an integer, such as "Gate", throws FormatException out of the
                // constructor.
                Number = Convert.ToInt32(cameraNumberWithPtz);
                PTZPreset = null;
            }
        }
        public static implicit operator string(CameraNumberWithPTZ c)
        {
            // The preset is dropped, and a null Number gives an empty string.
            return c.Number.ToString();
        }
    }

    /// <summary>
    /// Local Cameras List
    /// </summary>
    class CamerasList
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CamerasList()
        {
        }

        #region Properties
        /// <summary>
        /// The source
        /// </summary>
        public IRecorder Source { get; set; }

        /// <summary>
        /// The system
        /// </summary>
        public IDVRSystem System { get; set; }

        /// <summary>
        /// The Guid used to Record on Cameras
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Time that this was created
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// A list of cameras configured by Name
        /// </summary>
        public List<CameraNameWithPTZ> CameraNames { get; set; }
        
        /// <summary>
        /// A list of cameras configured by Number
        /// </summary>
        public List<CameraNumberWithPTZ> CameraIds { get; set; }
        #endregion

        /// <summary>
        /// Two lists are equal when both the name lists and the id lists have the same counts and
        /// each left item's Name or Number appears somewhere on the right. Presets, Guid, Time and
        /// Source are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            CamerasList rhs = obj as CamerasList;

            if (rhs == null)
            {
                return false;
            }

            // Null lists count as empty, so an entry started by name compares equal to a probe
            // that has only names.
            List<CameraNameWithPTZ> names = CameraNames ?? new List<CameraNameWithPTZ>();
            List<CameraNameWithPTZ> rhsNames = rhs.CameraNames ?? new List<CameraNameWithPTZ>();
            List<CameraNumberWithPTZ> ids = CameraIds ?? new List<CameraNumberWithPTZ>();
            List<CameraNumberWithPTZ> rhsIds = rhs.CameraIds ?? new List<CameraNumberWithPTZ>();

            if (names.Count != rhsNames.Count)
            {
                return false;
            }

            if (ids.Count != rhsIds.Count)
            {
                return false;
            }

            // The check runs from left to right only. ["Lobby", "Lobby"] against ["Lobby", "Gate"]
            // has equal counts and every left name is found, so it is equal.
            foreach (CameraNameWithPTZ c in names)
            {
                bool found = false;

                foreach (CameraNameWithPTZ r in rhsNames)
                {
                    if (r.Name == c.Name)
                    {
                        found = true;
                    }
                }

                if (found == false)
                {
                    return false;
                }
            }

            foreach (CameraNumberWithPTZ c in ids)
            {
                bool found = false;

                foreach (CameraNumberWithPTZ r in rhsIds)
                {
                    if (r.Number == c.Number )
                    {
                        found = true;
                    }
                }

                if (found == false)
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Cache entry that ties a host string to its opened system and the recorder found at that
    /// host.
    /// </summary>
    class DigitalSentryServer
    {
        public DigitalSentryServer()
        {
        }

        public DigitalSentryServer(string ipAddress, IDVRSystem system, IRecorder recorder)
        {
            Hostname = ipAddress;
            System= system;
            Recorder = recorder;
        }

        public string Hostname { get; set; }
        public IDVRSystem System { get; set; }
        public IRecorder Recorder { get; set; }
    }

    /// <summary>
    /// Groups a thread, a DSConneXContract and a success flag into one object.
    /// </summary>
    class CreateThreadData
    {
        public System.Threading.Thread Thread { get; set; }
        public DSConneXContract Contract { get; set; }
        public bool Success { get; set; }
    }
}

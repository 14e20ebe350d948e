// Stand-in for the DVR vendor's client SDK (Integral.Client.Sources). It simulates one recorder per
// line of an inventory file (see dvr-inventory.txt) and writes each action to the log instead of
// driving real video hardware. Only the members that the plug-in calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;

namespace Integral.Client.Sources
{
	public enum ConnectionState { Disconnected, Connected }

	public enum RecordSpeed { Seconds1 }

	public interface IPTZControl
	{
		void PresetCall(int preset);
	}

	public interface IStreamRenderInfo
	{
		IPTZControl PTZControl { get; }
	}

	public interface ICamera
	{
		string Name { get; }
		int Number { get; }
		IPTZControl PTZControl { get; }
		IStreamRenderInfo Render(object target);
	}

	public interface IRecorder
	{
		List<ICamera> Cameras { get; }
		int StartRecording(Guid guid, RecordCameraInfo info);
		void StopRecording(Guid guid);
	}

	public interface IDVRSystem
	{
		ConnectionState ConnectionStatus { get; }
		RecorderCollection Recorders { get; }
		void Open();
	}

	public class RecorderCollection : List<IRecorder>
	{
		public IRecorder FindByIPAddress(string ipAddress)
		{
			return this.Cast<Recorder>().FirstOrDefault(r => r.IPAddress == ipAddress);
		}
	}

	public class RecordCameraInfo
	{
		public RecordCameraInfo()
		{
			Cameras = new List<ICamera>();
		}

		public List<ICamera> Cameras { get; set; }
		public bool Alarmed { get; set; }
		public TimeSpan BeginRecordDelay { get; set; }
		public string Description { get; set; }
		public bool ShowDescriptionAsOverlay { get; set; }
		public TimeSpan Duration { get; set; }
		public RecordSpeed Speed { get; set; }
		public TimeSpan PreAlarm { get; set; }
		public TimeSpan PostAlarm { get; set; }
	}

	public static class SystemFactory
	{
		static readonly Dictionary<string, DvrSystem> _systems = new Dictionary<string, DvrSystem>();

		public static T FindOrCreateSystem<T>(string address, int port, string user, string password) where T : IDVRSystem
		{
			lock (_systems)
			{
				var lKey = address + ":" + port;
				DvrSystem lSystem;
				if (!_systems.TryGetValue(lKey, out lSystem))
					_systems[lKey] = lSystem = new DvrSystem(address, port);
				return (T)(IDVRSystem)lSystem;
			}
		}

		public static void RemoveAllSystems()
		{
			lock (_systems)
				_systems.Clear();
		}
	}

	class DvrSystem : IDVRSystem
	{
		readonly string _address;
		readonly int _port;

		public DvrSystem(string address, int port)
		{
			_address = address;
			_port = port;
			Recorders = new RecorderCollection();
		}

		public ConnectionState ConnectionStatus { get; private set; }
		public RecorderCollection Recorders { get; private set; }

		// Each Open reads the inventory again, so a DVR taken out of it can no longer be reached.
		public void Open()
		{
			var lPath = Environment.GetEnvironmentVariable("DVR_INVENTORY");
			if (string.IsNullOrEmpty(lPath))
				lPath = Path.Combine(Path.GetDirectoryName(typeof(DvrSystem).Assembly.Location), "dvr-inventory.txt");
			var lLine = File.ReadAllLines(lPath).Select(l => l.Split('|')).FirstOrDefault(f => f.Length > 1 && f[0].Trim() == _address && f[1].Trim() == _port.ToString());
			if (lLine == null)
			{
				ConnectionStatus = ConnectionState.Disconnected;
				throw new InvalidOperationException(string.Format("No DVR answers at {0}:{1}", _address, _port));
			}
			if (Recorders.Count == 0)
				Recorders.Add(new Recorder(_address, lLine.Skip(2).Select(c => c.Trim().Split(new[] { ':' }, 2))
					.Select(c => (ICamera)new Camera(Convert.ToInt32(c[0]), c[1].TrimEnd('*'), c[1].EndsWith("*")))));
			ConnectionStatus = ConnectionState.Connected;
		}
	}

	class Recorder : IRecorder
	{
		static readonly ILog _log = LogManager.GetLogger("Integral.Client.Sources");
		readonly Dictionary<Guid, RecordCameraInfo> _recordings = new Dictionary<Guid, RecordCameraInfo>();

		public Recorder(string ipAddress, IEnumerable<ICamera> cameras)
		{
			IPAddress = ipAddress;
			Cameras = cameras.ToList();
		}

		public string IPAddress { get; private set; }
		public List<ICamera> Cameras { get; private set; }

		public int StartRecording(Guid guid, RecordCameraInfo info)
		{
			lock (_recordings)
				_recordings[guid] = info;
			_log.InfoFormat("DVR {0}: start recording {1} on cameras {2}; alarmed {3}, delay {4}, duration {5}, pre-alarm {6}, post-alarm {7}, speed {8}, overlay '{9}' (shown: {10})",
				IPAddress, guid, Describe(info.Cameras), info.Alarmed, info.BeginRecordDelay, info.Duration, info.PreAlarm, info.PostAlarm, info.Speed, info.Description, info.ShowDescriptionAsOverlay);
			return 0;
		}

		public void StopRecording(Guid guid)
		{
			RecordCameraInfo lInfo;
			lock (_recordings)
			{
				if (!_recordings.TryGetValue(guid, out lInfo))
				{
					_log.WarnFormat("DVR {0}: no recording {1} to stop", IPAddress, guid);
					return;
				}
				_recordings.Remove(guid);
			}
			_log.InfoFormat("DVR {0}: stop recording {1} on cameras {2}", IPAddress, guid, Describe(lInfo.Cameras));
		}

		static string Describe(IEnumerable<ICamera> cameras)
		{
			return string.Join(", ", cameras.Select(c => c.Number + " " + c.Name));
		}
	}

	class Camera : ICamera, IStreamRenderInfo, IPTZControl
	{
		static readonly ILog _log = LogManager.GetLogger("Integral.Client.Sources");
		readonly bool _ptz;

		public Camera(int number, string name, bool ptz)
		{
			Number = number;
			Name = name;
			_ptz = ptz;
		}

		public string Name { get; private set; }
		public int Number { get; private set; }
		public IPTZControl PTZControl { get { return _ptz ? this : null; } }

		public IStreamRenderInfo Render(object target)
		{
			return this;
		}

		public void PresetCall(int preset)
		{
			_log.InfoFormat("Camera {0} {1}: moved to PTZ preset {2}", Number, Name, preset);
		}
	}
}

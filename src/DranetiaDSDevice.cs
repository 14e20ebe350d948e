/*
 * Represents one configured video server as a device instance. It is built either from an address,
 * port and configuration or from a connection form. The first two constructors embed the IP
 * address in the display name.
 */
using System;
using Infinias.EAC.RuleAction.Discovery;

using log4net;

namespace Dranetia.DigitalSentry
{
	#region RADL and XML
	
	public class DranetiaDSDevice : DeviceInstance<DranetiaDSDevice>
	{
		#region Constructors

      public DranetiaDSDevice(string ip, int port, DeviceConfiguration config) 
			: base("", ip, string.Empty, port, true, config)
		{
		    Name = string.Format("Dranetia DS/DVX ({0})", ip);
		}

		public DranetiaDSDevice(DSConneXContract contract) : base()
		{
			Name = string.Format("Dranetia DS/DVX ({0})", contract.IPAddress);
			IPAddress = contract.IPAddress;
			Id = contract.Id;
			// Convert.ToInt32 throws on non-numeric port text, so the contract should pass
			// Validate first.
			Port = Convert.ToInt32(contract.Port);
			SetCredentials(new Credentials(contract.Username, contract.Password));
		}
		
		public DranetiaDSDevice() : base() { }

		#endregion
	}

	#endregion
}

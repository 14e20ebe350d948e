/*
 * Holds the connection settings a user enters for one device (address, port, username, password)
 * and checks them before the device is created. The constructors fill the fields either from fixed
 * defaults or from an existing device. CopyFrom refreshes the address and port from a device.
 * Validate sets a flag for each failing field and the ErrorText message, and returns whether every
 * check passed.
 */
using System.Text.RegularExpressions;
using Infinias.EAC.RuleAction.Discovery;

namespace Dranetia.DigitalSentry
{

    public class DSConneXContract : CustomConfigurationBase<DSConneXContract, DranetiaDSDevice>
    {
        /// <summary>
        /// Delegates with no device, so the default values below apply in write mode.
        /// </summary>
        public DSConneXContract() : this((DeviceInstance<DranetiaDSDevice>)null)
        {
        }

        /// <summary>
        /// Gives a blank form in the given mode; the create page uses it with RenderMode.Create.
        /// </summary>
        public DSConneXContract(RenderMode mode) : this(null, mode)
        {
        }

        public DSConneXContract(DeviceInstance<DranetiaDSDevice> device) : this(device, RenderMode.write)
        {
        }

        /// <summary>
        /// With no device, the form starts from the fixed port and default credentials. With a
        /// device, it mirrors the device's stored address, port and credentials. Id is left empty
        /// in both cases.
        /// </summary>
        public DSConneXContract(DeviceInstance<DranetiaDSDevice> device, RenderMode mode)
            : base(mode)
        {
            DefaultHtmlPage = "DSConneXConfig.st";

            if (device == null)
            {
                Id = "";
                IPAddress = "";
                Port = "18772";
                Username = "admin";
                Password = "admin";
            }
            else
            {
                Id = "";
                IPAddress = device.IPAddress;
                Port = device.Port.ToString();
                Username = device.GetCredentials().Username;
                Password = device.GetCredentials().Password;
            }
        }
        /// <summary>
        /// Only the address and port are read from the device here. The template name is set again
        /// after the base copy.
        /// </summary>
        public override void CopyFrom(DranetiaDSDevice device)
        {
            base.CopyFrom(device);
            IPAddress = device.IPAddress;
            Port = device.Port.ToString();
            DefaultHtmlPage = "DSConneXConfig.st";
        }

        public string IPAddress
        {
            get;
            set;
        }

        public string Port
        {
            get;
            set;
        }

        /// <summary>
        /// Validate sets these flags to true for failing fields and never clears them.
        /// </summary>
        public bool IPAddressIsError
        {
            get;
            set;
        }

        public bool PortIsError
        {
            get;
            set;
        }

        public bool UsernameIsError
        {
            get;
            set;
        }

        public bool PasswordIsError
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true only when no flag is set. An empty address gets the same message as a
        /// malformed one. A failing username or password sets only its flag, with no message.
        /// </summary>
        public override bool Validate()
        {
            ErrorText = "";

            if (string.IsNullOrEmpty(IPAddress))
            {
                IPAddressIsError = true;
                ErrorText = "A valid IP Address must be provided.";
            }

            if (string.IsNullOrEmpty(Username))
            {
                UsernameIsError = true;
            }

            if (string.IsNullOrEmpty(Password))
            {
                PasswordIsError = true;
            }

            uint portNumber;
            // uint.TryParse rejects empty text, signs and non-digits; a port must be 1 to 65535.
            if (!uint.TryParse(Port, out portNumber) || portNumber == 0 || portNumber > 65535)
            {
                PortIsError = true;
            }

            var ipv4Regex = new Regex(@"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            if (IPAddress != null && !ipv4Regex.IsMatch(IPAddress))
            {
                IPAddressIsError = true;
                ErrorText = "A valid IP Address must be provided.";
            }

            return !IPAddressIsError && !UsernameIsError && !PasswordIsError && !PortIsError;
        }
    }
}

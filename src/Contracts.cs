/*
 * Defines the data a Digital Sentry plug-in exchanges with its forms and callers: a helper that
 * spaces out capitalised words, a creation-form contract that keeps a progress counter as text and
 * shows it as a spinner character, credentials with a default port of 18772, camera form data
 * built on those credentials, and a result that converts to its ToString text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Infinias.EAC.RuleAction.Discovery;

namespace Dranetia.DigitalSentry
{
	public static class DSConneXExtensions
	{
		public static string SpaceIt(this string s)
		{
			try
			{
				// The capturing group keeps each matched word in the result with empty strings
				// between them, so "CameraName" splits to "", "Camera", "", "Name", "" and is
				// joined as "  Camera  Name ". Collapsing the spaces and trimming then gives
				// "Camera Name".
				String[] array = Regex.Split(s, "([A-Z]+[a-z0-9]+)", RegexOptions.Compiled);
				var finalString = string.Empty;
				foreach (String item in array)
				{
					finalString += " " + item;
				}
				return Regex.Replace(finalString, " {2,}", " ").TrimStart(' ').TrimEnd(' ');
			}
			catch
			{
				// A failed split, as on a null string, hands back the input unchanged.
				return s;
			}
		}
	}
	
	public class DSConneXCreatingContract : CustomConfigurationBase<DSConneXCreatingContract, DranetiaDSDevice>
	{
		public DSConneXCreatingContract() : this(RenderMode.Create) { }
		public DSConneXCreatingContract(RenderMode mode) : base (mode)
		{
			DefaultHtmlPage = "DSConneXCreatingPage.st";
			ProgressInt = 0;
		}

		public string DeviceId { get; set; }
		public string Progress { get; set; }
		public string ProgressDisplay
		{
			get
			{
				// The count steps through the four characters twice in every eight, so 5 shows
				// "/". A negative count gives a negative remainder, matches no case and falls
				// through to the empty string.
				switch(ProgressInt % 8)
				{
					case 0:
					case 4:
						return "|";
					case 1:
					case 5:
						return "/";
					case 2:
					case 6:
						return "-";
					case 3:
					case 7:
						return "\\";
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Progress holds the count as text, and a null Progress reads as 0.
		/// </summary>
		private int ProgressInt
		{
			get
			{
				return Convert.ToInt32(Progress);
			}
			set
			{
				Progress = value.ToString();
			}
		}
		
		public void IncrementProgress()
		{
			ProgressInt += 1;
		}
		
		public int GetProgress()
		{
			return ProgressInt;
		}
		
		public override bool Validate()
		{
			return true;
		}
		
	}
	public class DigitalSentryCredentials : BaseCredentials
	{
		public DigitalSentryCredentials() { Port = 18772; }
		public DigitalSentryCredentials(string user, string pass) : base(user,pass) { Port = 18772; }

		public string DeviceId { get; set; }
		public int Port { get; set; }
	}
	public class CamerasFormData : DigitalSentryCredentials
	{
		public CamerasFormData()
		{
			CameraNames = new List<string>();
			CameraIds = new List<string>();
		}
		public CamerasFormData(string deviceId, int port, string user, string passwd) : this()
		{
			DeviceId = deviceId;
			Port = port;
			Username = user;
			Password = passwd;
		}
		
		public List<string> CameraNames { get; set; }
		public List<string> CameraIds { get; set; }
		public bool Recording { get; set; }
		public bool Alarmed { get; set; }
		public int Duration { get; set; }
		public string Overlay { get; set; }
		public int PreAlarm { get; set; }
		public int PostAlarm { get; set; }
		public int Delay { get; set; }
		public string Speed { get; set; }
		
	}

	public class CamerasReturnData : SerializableContract<CamerasReturnData>
	{
      public CamerasReturnData() {}
		public CamerasReturnData(bool success, Guid guid, string errorMsg)
		{
			Success = success;
			Guid = guid;
			ErrorMessage = errorMsg;
		}
		public bool Success {get;set;}
		public string ErrorMessage {get;set;}
		public Guid Guid {get;set;}

		public static implicit operator string(CamerasReturnData c)
		{
			return c.ToString();
		}
	}
	

}

/*
 * Holds the app's user settings with defaults for scanning, error reporting and API timeouts. The
 * user record and device id are created lazily on first read, and the last used version is kept as
 * a string that the Version property converts to and from.
 */
using System;
using Plugin.BLE.Abstractions.Contracts;
using Newtonsoft.Json;

namespace AlvoRia.Models.Settings
{
	public class Preferences
	{
		private User user = null;
		private string deviceId = null;
	
		/// <summary>
		/// The first read creates an empty User and keeps it, so this property never returns null.
		/// </summary>
		public User User { get { user = user ?? new User(); return user; }
			private set { user = value; } }

		public bool InformUserOnCriticalErrors { get; set; }
		public bool DidAskUserReportErrors { get; set; }
		public bool AutomaticallyReportErrors { get; set; }

		public string LastUsedVersionSerialized { get; set; }  // needed by shared preferences
		[JsonIgnore]
		public Version LastUsedVersion
		{
			// Reading is not side-effect free. A missing or unparsable string is reset to "0.0.0",
			// and 0.0.0 is returned.
			get
			{
				Version version;
				if (Version.TryParse(LastUsedVersionSerialized, out version))
					return version;

				var v = new Version(0, 0, 0);
				LastUsedVersionSerialized = string.Format("{0}.{1}.{2}", v.Major, v.Minor, v. Build);
				return v;
			}
			set
			{
				LastUsedVersionSerialized = string.Format("{0}.{1}.{2}", value.Major, value.Minor, value.Build);
			}
		}

		public int ScanTime { get; set; } = 10;
		public ScanMode ScanMode { get; set; } = ScanMode.Balanced;
		public bool AutomaticallyStartScan { get; set; } = true;
		public bool DisconnectOnCriticalErrors { get; set; } = true;
		public bool ShowAccountPageOnStartupIfInvalidCredentials { get; set; } = true;

		public TimeSpan EConnectApiTimeout { get; set; } = TimeSpan.FromSeconds(8);
		public TimeSpan DeviceFirmwareApiTimeout { get; set; } = TimeSpan.FromSeconds(8);

		public string DeviceId 
		{ 
			get
			{
				// The id is generated once per instance and then reused. Assigning null makes the
				// next read generate a new one.
				deviceId = deviceId ?? Guid.NewGuid().ToString();
				return deviceId;
			}
			set
			{
				deviceId = value;
			}
		}
	}
}

using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace AlvoRia
{
    /// <summary>
    /// The app's service addresses, accounts and constants, read from AppData.json beside the app
    /// (or from the file that the ALVORIA_APPDATA environment variable names).
    /// </summary>
    public static class AppData
    {
        private static readonly JObject settings = JObject.Parse(File.ReadAllText(
            Environment.GetEnvironmentVariable("ALVORIA_APPDATA") ?? Path.Combine(AppContext.BaseDirectory, "AppData.json")));

        public static string Client => (string)settings[nameof(Client)];
        public static string EconnectUrlProd => (string)settings[nameof(EconnectUrlProd)];
        public static string EconnectUserAgent => (string)settings[nameof(EconnectUserAgent)];
        public static string EconnectRegistrationProdUrl => (string)settings[nameof(EconnectRegistrationProdUrl)];
        public static string EconnectRegistrationPageUser => (string)settings[nameof(EconnectRegistrationPageUser)];
        public static string EconnectRegistrationPagePassword => (string)settings[nameof(EconnectRegistrationPagePassword)];
        public static string DocumentsApiUrl => (string)settings[nameof(DocumentsApiUrl)];
        public static string DocumentApiAuthorizationUser => (string)settings[nameof(DocumentApiAuthorizationUser)];
        public static string DocumentApiAuthorizationPassword => (string)settings[nameof(DocumentApiAuthorizationPassword)];
        public static string DeviceFirmwareUrlProd => (string)settings[nameof(DeviceFirmwareUrlProd)];
        public static string DeviceFirmwareAuthUsername => (string)settings[nameof(DeviceFirmwareAuthUsername)];
        public static string DeviceFirmwareAuthPassword => (string)settings[nameof(DeviceFirmwareAuthPassword)];
        public static string ForceUpdateUrlProd => (string)settings[nameof(ForceUpdateUrlProd)];
        public static string ConfigurationFileExtension => (string)settings[nameof(ConfigurationFileExtension)];
        public static string LatestSoundIndexFileVersion => (string)settings[nameof(LatestSoundIndexFileVersion)];
    }
}

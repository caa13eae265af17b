/*
 * Builds the application's storage paths under a public and a private root that subclasses supply,
 * and reads and writes JSON text files in those folders. Every path is RootPublic or RootPrivate
 * joined with "CONNECT" and a fixed folder name, and the per-product getters append one more
 * segment. The JSON methods create the folder first, so callers may pass a folder that does not
 * exist yet.
 */
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlvoRia.Services.IO
{
    public abstract class FileSystemServiceAbstract : IFileSystemService
    {
        public abstract string RootPublic { get; }
        public abstract string RootPrivate { get; }

        /// <summary>
        /// Configuration lives under the public root, and the legacy folder has the same sub-path
        /// under the private root. For example, with RootPrivate "/p" the legacy folder is
        /// "/p/CONNECT/Configuration".
        /// </summary>
        public string ConfigurationDirectoryPath => Path.Combine(RootPublic, "CONNECT", "Configuration");
        public string LegacyConfigurationDirectoryPath => Path.Combine(RootPrivate, "CONNECT", "Configuration");

        public string DeviceSoundFilePath => Path.Combine(RootPublic, "CONNECT", "DeviceSoundFiles");

        public string DeviceFirmwarePath => Path.Combine(RootPrivate, "CONNECT", "DeviceFirmware");

        public string DeviceConfigSearchPath => Path.Combine(RootPrivate, "CONNECT", "DeviceConfigSearch");

        public string UserPath => Path.Combine(RootPrivate, "CONNECT", "User");

        public string DeviceConfigBookmarksPath => Path.Combine(RootPrivate, "CONNECT", "DeviceConfigBookmarks");

        public string ScreenshotPath => Path.Combine(RootPublic, "CONNECT", "Screenshots");

        public string GetLegacyProductFolderPath(string productDirectoryName)
        {
            return Path.Combine(LegacyConfigurationDirectoryPath, productDirectoryName);
        }

        public string GetProductFolderPath(string productDirectoryName)
        {
            return Path.Combine(ConfigurationDirectoryPath, productDirectoryName);
        }

        public string GetDeviceSoundFileFolderPath(string productDirectoryName)
        {
            return Path.Combine(DeviceSoundFilePath, productDirectoryName);
        }

        public string GetDeviceFirmwareFolderPath(string productDirectoryName)
        {
            return Path.Combine(DeviceFirmwarePath, productDirectoryName);
        }

        public string GetDeviceConfigSearchFolderPath(string productDirectoryName)
        {
            return Path.Combine(DeviceConfigSearchPath, productDirectoryName);
        }

        /// <summary>
        /// Nests by user before product, e.g. "/p/CONNECT/DeviceConfigBookmarks/u/prod".
        /// </summary>
        public string GetDeviceConfigBookmarksFolderPath(string user, string productDirectoryName)
        {
            return Path.Combine(DeviceConfigBookmarksPath, user, productDirectoryName);
        }

        public string GetUserFolderPath()
        {
            return UserPath;
        }

        public string GetScreenshotFolderPath()
        {
            return ScreenshotPath;
        }

        public async Task SaveJsonFileString(string folderPath, string fileName, List<object> items)
        {
            // The path is joined with a literal "/", so "a/b" and "x.json" give "a/b/x.json".
            var local = folderPath + @"/" + fileName;

            Directory.CreateDirectory(folderPath);
            // The whole list becomes one JSON array, which replaces any existing file content.
            string json = JsonConvert.SerializeObject(items);

            await File.WriteAllTextAsync(local, json);
        }

        public async Task<string> GetJsonString(string folderPath, string fileName)
        {
            var local = folderPath + @"/" + fileName;

            // Creating the folder on a read means a lookup can leave an empty folder behind; a
            // missing file returns null rather than throwing.
            Directory.CreateDirectory(folderPath);
            if (File.Exists(local))
            {
                string json = await File.ReadAllTextAsync(local);
                return json;
            }

            return null;
        }
    }
}

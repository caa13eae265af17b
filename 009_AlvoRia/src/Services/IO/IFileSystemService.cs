/*
 * Declares where the app keeps its files: public and private roots, configuration, sound file and
 * firmware directories, and per-product folder lookups keyed by a product directory name, with
 * legacy variants for configuration. JSON is saved from an object list and read back by folder and
 * file name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlvoRia.Services.IO
{
    public interface IFileSystemService
    {
        string RootPublic { get; }
        string RootPrivate { get; }
        string ConfigurationDirectoryPath { get; }
        string LegacyConfigurationDirectoryPath { get; }
        string DeviceSoundFilePath { get; }
        string DeviceFirmwarePath { get; }

        string GetProductFolderPath(string productDirectoryName);
        string GetLegacyProductFolderPath(string productDirectoryName);
        string GetDeviceSoundFileFolderPath(string productDirectoryName);
        string GetDeviceFirmwareFolderPath(string productDirectoryName);
        string GetDeviceConfigSearchFolderPath(string productDirectoryName);
        /// <summary>
        /// The bookmarks folder takes a user as well as a product directory name, unlike the other
        /// product lookups.
        /// </summary>
        string GetDeviceConfigBookmarksFolderPath(string user, string productDirectoryName);
        string GetUserFolderPath();
        string GetScreenshotFolderPath();
        /// <summary>
        /// Items are passed as plain objects, and GetJsonString returns the stored text rather than
        /// deserialized items.
        /// </summary>
        Task SaveJsonFileString(string folderPath, string fileName, List<object> items);
        Task<string> GetJsonString(string folderPath, string fileName);
    }
}

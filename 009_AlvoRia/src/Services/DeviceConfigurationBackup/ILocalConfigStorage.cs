using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceConfigurationBackup
{
    /// <summary>
    /// Backups of a device's configuration, kept as files on the phone: saved from the device,
    /// downloaded from the cloud, written back to the device, renamed and deleted.
    /// </summary>
    public interface ILocalConfigStorage
    {
        event EventHandler FilesChanged;
        IEnumerable<string> Files { get; }
        Task LoadFile(string filePath, CancellationToken cancellationToken, Action<int> onProgress);
        Task SaveFile(string name, bool mayOverWrite, CancellationToken cancellationToken, Action<int> onProgress);
        void DeleteFile(string filePath);
        void RenameFile(string oldFilePath, string newName, Action<string> setNewFilePath);
        Task DownloadConfigFromCloudAndSaveInLocalStorage(string serialNumber, CancellationToken cancellationToken);
        string GetName(string filePath);
        DateTime GetLastWriteTime(string filePath);
    }
}

using ValviMex.eConnect.MobileClientApi;

namespace AlvoRia.Services.DeviceConfiguration
{
    /// <summary>
    /// Queue of device requests for the cloud, kept on the file system until they are uploaded.
    /// </summary>
    public interface IChangeLogFileSystemCache
    {
        /// <summary>
        /// Starts uploading on sign-in and whenever Internet access returns.
        /// </summary>
        void Initialize();
        void Push<T>(T request) where T : IDeviceRequest;
        void Commit();
        void TransmitLogCache();
    }
}

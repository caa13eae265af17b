/*
 * Message carrying a Synchronized state; ChangeLogFileSystemCache publishes one on each assignment
 * of its Synchronized property.
 */
namespace AlvoRia.Services.DeviceConfiguration
{
    public class UploadToCloudStatusMessage
    {
        public Synchronized Synchronized { get; set; }

        public UploadToCloudStatusMessage(Synchronized synchronized)
        {
            Synchronized = synchronized;
        }
    }
}

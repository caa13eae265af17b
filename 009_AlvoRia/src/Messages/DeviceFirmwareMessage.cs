namespace AlvoRia.Messages
{
    /// <summary>
    /// A firmware file picked for the update.
    /// </summary>
    public class DeviceFirmwareMessage
    {
        public string FilePath { get; set; }
    }
}

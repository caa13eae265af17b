namespace AlvoRia.Messages
{
    /// <summary>
    /// A sound file picked for a position of the device's sound memory.
    /// </summary>
    public class DeviceSoundFileMessage
    {
        public string FilePath { get; set; }
        public int SelectedPosition { get; set; }
    }
}

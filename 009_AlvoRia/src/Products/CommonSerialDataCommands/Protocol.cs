namespace AlvoRia.Products.CommonSerialDataCommands
{
    public static class Protocol
    {
        /// <summary>
        /// Bootloaders up to Standard are entered with the USB protocol command 0x71.
        /// </summary>
        public enum BootloaderTypes
        {
            Standard = 1
        }
    }
}

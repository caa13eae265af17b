/*
 * A property holder for the product, version and boot-loader model values read over USB. It has no
 * logic of its own.
 */
namespace AlvoRia.Models.Products
{
    public class USBInfo 
    {      
        public int ProductId { get; set; }

        public byte HwVersion { get; set; }

        public byte BlType { get; set; }

        public byte[] BlVersion { get; set; }

        public byte[] SwVersion { get; set; }

        public BLModel BlModel { get; set; }

        public enum BLModel
        {
            OldModel = 1,
            NewModel = 2,
            /// <summary>
            /// Standard and BLE share the values 1 and 2 with OldModel and NewModel, so each pair
            /// compares equal.
            /// </summary>
            Standard = OldModel,
            BLE = NewModel
        }
    }
}

using AlvoRia;
using AlvoRia.Models.Products;
using AlvoRia.Models.Products.CONNECTableDemo;
using AlvoRia.Models.Products.GL6;
using AlvoRia.Products;

// The product catalogue: id, product and device info types, name, firmware name, article number,
// icon, hardware range, sound file support, USB only, category.
[assembly: ProductInfo(19, typeof(MX2), typeof(TelephoneDeviceInfo), "MX2", "MX2", "MX2-100", "icon", 0, 255, false, false, Category.EmergencyPhones)]
[assembly: ProductInfo(21, typeof(SL1), typeof(TelephoneDeviceInfo), "SL1", "SL1", "SL1-100", "icon", 0, 255, false, false, Category.EmergencyPhones)]
[assembly: ProductInfo(23, typeof(SL2), typeof(TelephoneDeviceInfo), "SL2", "SL2", "SL2-100", "icon", 0, 255, false, false, Category.EmergencyPhones)]
[assembly: ProductInfo(24, typeof(SL6), typeof(TelephoneDeviceInfo), "SL6", "SL6", "SL6-100", "icon", 0, 255, true, false, Category.EmergencyPhones)]
[assembly: ProductInfo(25, typeof(SL6Plus), typeof(SL6PlusDeviceInfo), "SL6+", "SL6-p2", "SL6P-100", "icon", 0, 255, true, false, Category.EmergencyPhones)]
[assembly: ProductInfo(27, typeof(GL6), typeof(TelephoneDeviceInfo), "GL6", "GL6", "GL6-100", "icon", 0, 255, false, false, Category.EmergencyPhones)]
[assembly: ProductInfo(43, typeof(GL1), typeof(TelephoneDeviceInfo), "GL1", "GL1", "GL1-100", "icon", 0, 255, false, false, Category.EmergencyPhones)]
[assembly: ProductInfo(30, typeof(S3000), typeof(TelephoneDeviceInfo), "S3000", "S3000", "S3000-100", "icon", 0, 255, false, false, Category.EmergencyPhones)]
[assembly: ProductInfo(34, typeof(MX3), typeof(TelephoneDeviceInfo), "MX3", "MX3", "MX3-100", "icon", 0, 255, false, false, Category.EmergencyPhones)]
[assembly: ProductInfo(35, typeof(MX3Plus), typeof(MX3PlusDeviceInfo), "MX3+", "MX3-p2", "MX3P-100", "icon", 0, 255, false, false, Category.EmergencyPhones)]
[assembly: ProductInfo(90, typeof(ConnectableDemo), typeof(DeviceInfo), "CONNECTable", "CONNECTable", "CON-100", "icon", 0, 255, false, false, Category.EmergencyPhones)]
[assembly: ProductInfo(45, typeof(FDT5), typeof(FDTxDeviceInfo), "FDT5", "FDT5", "FDT5-100", "icon", 0, 255, true, false, Category.Displays)]
[assembly: ProductInfo(47, typeof(FDT4), typeof(FDTxDeviceInfo), "FDT4", "FDT4", "FDT4-100", "icon", 0, 255, true, false, Category.Displays)]
[assembly: ProductInfo(49, typeof(FDT7), typeof(FDTxDeviceInfo), "FDT7", "FDT7", "FDT7-100", "icon", 0, 255, true, false, Category.Displays)]
[assembly: ProductInfo(68, typeof(FDT4Octans), typeof(FDTxDeviceInfo), "FDT4 Octans", "FDT4O", "FDT4O-100", "icon", 0, 255, true, false, Category.Displays)]
[assembly: ProductInfo(69, typeof(FDT5Octans), typeof(FDTxDeviceInfo), "FDT5 Octans", "FDT5O", "FDT5O-100", "icon", 0, 255, true, false, Category.Displays)]
[assembly: ProductInfo(70, typeof(FDT7Octans), typeof(FDTxDeviceInfo), "FDT7 Octans", "FDT7O", "FDT7O-100", "icon", 0, 255, true, false, Category.Displays)]
[assembly: ProductInfo(16, typeof(FD1600), typeof(FD1600DeviceInfo), "FD1600", "FD1600", "FD1600-100", "icon", 0, 255, true, false, Category.Displays)]
[assembly: ProductInfo(40, typeof(IPS), typeof(DeviceInfo), "IPS", "IPS", "IPS-100", "icon", 0, 255, false, false, Category.Positioning)]
[assembly: ProductInfo(41, typeof(IMS), typeof(DeviceInfo), "IMS", "IMS", "IMS-100", "icon", 0, 255, false, false, Category.Positioning)]

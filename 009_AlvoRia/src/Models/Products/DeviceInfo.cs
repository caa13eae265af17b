/*
 * Models the static metadata of a product and the live or demo state of one device. DeviceInfo
 * keeps most of its company, address and note data in an eConnect GetDeviceInformationResponse,
 * and several properties read and write straight through it. Attributes on properties drive
 * reflection-built views for the scanner list, the device root page and crash reports. The static
 * factories pick the concrete DeviceInfo subclass from ProductInfo.DeviceInfoType and build it
 * with Activator.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using AlvoRia.Models.BLE;
using AlvoRia.Products;
using System.Collections.Generic;
using System.Xml.Serialization;
using AlvoRia.Services.Products;
using ValviMex.eConnect.MobileClientApi;
using Plugin.BLE.Abstractions.Contracts;


namespace AlvoRia.Models.Products
{
	/// <summary>
	/// One key/value row built by reflection. A null ShowForProductIDS means the row applies to
	/// every product.
	/// </summary>
	public struct DeviceInfoDisplayProperty
	{
		public string Key { get; set; }
		public string Value { get; set; }
		public bool IsKeyVisible { get; set; }

		public bool LocalizeValue { get; set; }

		public int Order { get; set; }

		public List<int> ShowForProductIDS {get;set;}
	}

	public class ProductInfo
	{
		public int Id { get; set; }
		public Type ProductType { get; private set; }
		public Type DeviceInfoType { get; private set; }
		[CrashInfo("ProductName")]
		public string Name { get; private set; }
		/// <summary>
		/// This requires Name to be set; for example "SL6+" becomes "SL6". Name stays null after
		/// the parameterless constructor, and Replace would then throw.
		/// </summary>
		public string ProductName => Name.Replace("+", string.Empty);  // Must be in sync with firmware updater
		public string DeviceFirmwareName { get; private set; }
		public string ArticleNumber { get; private set; }
		public string Icon { get; private set; }
		/// <summary>
		/// MinHw and MaxHw form an inclusive range of hardware major versions, which
		/// FromBleAdvertisement checks when it matches an advertisement.
		/// </summary>
		public int MinHw { get; private set; }
		public int MaxHw { get; private set; }
		public bool HasSoundFileSupport { get; set; }
		public bool HasOnlyUSBSupport { get; set; }

		public Category Category { get; private set; }

		public ProductInfo()
		{
		}

		public ProductInfo(int id, Type productType, Type deviceInfoType, string name, string deviceFirmwareName, string articleNumber, string icon, int minHw, int maxHw, bool hasSoundFileSupport, bool hasOnlyUSBSupport, Category category)
		{
			Id = id;
			ProductType = productType;
			DeviceInfoType = deviceInfoType;
			Name = name;
			DeviceFirmwareName = deviceFirmwareName;
			ArticleNumber = articleNumber;
			Icon = icon;
			MinHw = minHw;
			MaxHw = maxHw;
			HasSoundFileSupport = hasSoundFileSupport;
			HasOnlyUSBSupport = hasOnlyUSBSupport;
			Category = category;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	public class SL6Plus : Product
	{
		public SL6Plus()
		{
		}
	}

	public class DeviceInfo
	{
		/// <summary>
		/// This backing field is written only through the normalising BlModel setter.
		/// </summary>
		private USBInfo.BLModel blModel;

		public BleService BleService { get; private set; }
		public IDevice LeDevice { get; private set; }

		public ICharacteristic RxCharacteristic { get; set; }
		public ICharacteristic TxCharacteristic { get; set; }

		[CrashInfo("DeviceFirmwareVersion")]
        [DeviceRootDisplay("FIRMWARE_VERSION", Order = 20)]
        public Version FirmwareVersion { get; set; }

		[CrashInfo("DeviceHardwareVersion")]
        [DeviceRootDisplay("HARDWARE_VERSION", Order = 30)]
        public Version HardwareVersion { get; set; }

		[CrashInfo("DeviceSerialNumber")]
        [DeviceRootDisplay("SERIAL_NUMBER", Order = 10)]
        public string Serial { get; set; }

        [CrashInfo("DeviceIMEINumber")]
        [DeviceRootDisplay("IMEI_NUMBER", Order = 15, ShowForProductId = 24)]
        public string IMEINumber{ get; set; }

        /// <summary>
        /// This reads the flag from EConnectDeviceInformation, so it requires that object to be
        /// set. The parameterless constructor leaves it null, as it does for Note, Address,
        /// CompanyId, ModifiedBy, ModifiedDate and CompanyName.
        /// </summary>
        public bool HasPendingConfiguration => EConnectDeviceInformation.ConfiurationChanged;
		public bool IsDisabled { get; set; }

		public ProductInfo ProductInfo { get; private set; }

		public bool IsDemoDevice { get; private set; }
		public bool IsDummy { get; private set; }

		[ScannerDisplay(IsKeyVisible = false)]
        [DeviceRootDisplay("DESCRIPTION", Order = 60)]
		public string Note 
		{
			get
			{
				return EConnectDeviceInformation.Note;
			}
			set
			{
				EConnectDeviceInformation.Note = value;
			}
		}

		[ScannerDisplay(IsKeyVisible = false)]
		[DeviceRootDisplay("ADDRESS", Order = 50)]
		public string Address
		{
			get
			{
				return EConnectDeviceInformation.Address.AddressLine1;
			}
			set
			{
				EConnectDeviceInformation.Address.AddressLine1 = value;
			}
		}

		public int CompanyId
		{
			get
			{
				return EConnectDeviceInformation.CurrentCompany.Id;
			}
			set
			{
				EConnectDeviceInformation.CurrentCompany.Id = value;
			}
		}

        public string ConfigDebugInfo { get; set; }

        [CrashInfo("DeviceModifiedBy")]
        [DeviceRootDisplay("MODIFIED_BY", Order = 150)]
		public string ModifiedBy
		{
			get
			{
                // A demo device reports a fixed placeholder editor instead of eConnect data.
                if (IsDemoDevice)
                    return "John Doe";
                
                return EConnectDeviceInformation.ModifiedBy;
			}
		}

        [CrashInfo("DeviceModifiedDate")]
        [DeviceRootDisplay("MODIFIED_DATE", Order = 200)]
		public string ModifiedDate
		{
			get
			{
                // On a demo device this returns the current time, so the value changes on each
                // read. In this custom format, "/" and ":" are replaced by the current culture's
                // date and time separators, and HH gives a 24-hour clock.
                if (IsDemoDevice)
                    return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                
                return EConnectDeviceInformation.ModifiedDateTimeLocal.ToString("yyyy/MM/dd HH:mm:ss");
			}
		}

        [DeviceRootDisplay("COMPANY_NAME", Order = 100)]
        public string CompanyName
		{
			get
			{
				return EConnectDeviceInformation.CurrentCompany.Name;
			}
			set
			{
				EConnectDeviceInformation.CurrentCompany.Name = value;
			}
		}

		/// <summary>
		/// XmlIgnore keeps this property and ErrorMessage out of XmlSerializer output.
		/// </summary>
		[XmlIgnore]
        public AlvoRia.Services.DeviceConfiguration.Synchronized Synchronized { get; set; }
		[XmlIgnore]
		public string ErrorMessage { get; set; }
		public List<Control> PendingConfigurationCache { get; set; }

		public GetDeviceInformationResponse EConnectDeviceInformation { get; set; }

        public bool SupportBleBootloader { get; set; }

		public bool IsInBootloader { get; set; }

        /// <summary>
        /// Both the getter and the setter collapse the enum to two states by its integer value. A
        /// value of 1 or less maps to OldModel and anything above 1 maps to NewModel. For example,
        /// assigning a value whose integer is 3 stores NewModel.
        /// </summary>
        public USBInfo.BLModel BlModel
        {
			get
            {
				return (int)blModel > 1 ? USBInfo.BLModel.NewModel : USBInfo.BLModel.OldModel;
            }
            set
            {
                blModel = (int)value <= 1 ? USBInfo.BLModel.OldModel : USBInfo.BLModel.NewModel;
            }
        }

		public int BLType { get; set; }

		/// <summary>
		/// This builds a placeholder that has no ProductInfo or EConnectDeviceInformation. ToString
		/// and the eConnect-backed properties therefore cannot be used on it.
		/// </summary>
		public DeviceInfo()
		{
			IsDummy = true;
        }

        public USBInfo USBInfo { get; set; }

		/// <summary>
		/// This is the demo constructor that GetOfflineDevice reaches through Activator. SL6 gets
		/// firmware 5.0 and every other product gets 9.99. EConnectDeviceInformation has to be
		/// created before Address, Note and CompanyName are assigned, because those setters write
		/// through it.
		/// </summary>
		public DeviceInfo(ProductInfo productInfo)
		{
			ProductInfo = productInfo;
			BleService = BleService.Empty;
			FirmwareVersion = productInfo.Id == AlvoRia.Products.SL6.ID ? new Version(5, 0) : new Version(9, 99);
			HardwareVersion = new Version(9, 0);
			Serial = "DEMO";
            IMEINumber = "DEMO";
            LeDevice = null;
			IsDisabled = false;
			IsDemoDevice = true;
			EConnectDeviceInformation = new GetDeviceInformationResponse();
			Address = "Example Street 1";
			Note = "ValviMex Office";
			CompanyName = "Some company";			
        }

		/// <summary>
		/// This matches the demo constructor and also records the bootloader model and type.
		/// BlModel is normalised by its setter.
		/// </summary>
		public DeviceInfo(ProductInfo productInfo, USBInfo.BLModel bLModel, int blType)
        {
            ProductInfo = productInfo;
            BlModel = bLModel;
            BLType = blType;
            BleService = BleService.Empty;
            FirmwareVersion = productInfo.Id == AlvoRia.Products.SL6.ID ? new Version(5, 0) : new Version(9, 99);
            HardwareVersion = new Version(9, 0);
            Serial = "DEMO";
			IMEINumber = "DEMO";
            LeDevice = null;
            IsDisabled = false;
            IsDemoDevice = true;
            EConnectDeviceInformation = new GetDeviceInformationResponse();
            Address = "Example Street 1";
            Note = "ValviMex Office";
            CompanyName = "Some company";
        }

		/// <summary>
		/// This is the live-device constructor. FromBleAdvertisement passes its six arguments in
		/// exactly this order through Activator, so every DeviceInfoType subclass needs a
		/// constructor with this signature. CompanyName is not set here, and IsDisabled keeps its
		/// default of false.
		/// </summary>
		public DeviceInfo(ProductInfo productInfo, string serial, Version fwV, Version hwV, IDevice leDevice, BleService bleService)
		{
			ProductInfo = productInfo;
			Serial = serial;
			FirmwareVersion = fwV;
			HardwareVersion = hwV;
			LeDevice = leDevice;
			BleService = bleService;
			IsDemoDevice = false;
			EConnectDeviceInformation = new GetDeviceInformationResponse();
			Address = "";
			Note = "";
		}

        public override string ToString()
        {
            return $"{ProductInfo.Name}, Serial: {Serial}, PID: {ProductInfo.Id}";
        }

		/// <summary>
		/// Searches assembly-level ProductInfoAttribute entries on the assembly that holds Product.
		/// It skips suppressed and USB-only products and keeps the first one whose Id matches and
		/// whose MinHw to MaxHw range contains the advertised hardware major version. For example,
		/// hardware 3.1 matches MinHw 2 and MaxHw 4. The method returns null when nothing matches,
		/// and it wraps any failure, including exceptions thrown by the constructor, in a new
		/// Exception.
		/// </summary>
		public static DeviceInfo FromBleAdvertisement(ManufacturerData manufacturerData, IDevice leDevice, BleService bleService)
		{
			try
			{
				var productInfo = Assembly.GetAssembly(typeof(Product))
					.GetCustomAttributes<ProductInfoAttribute>()
					.Where(pi => !pi.IsSuppressed && !pi.HasOnlyUSBSupport)
					.Select(pi => pi.ProductInfo)
					.Where(pi => pi.Id == manufacturerData.Id)
					.Where(pi => pi.MinHw <= manufacturerData.Hw.Major)
					.Where(pi => pi.MaxHw >= manufacturerData.Hw.Major)
					.FirstOrDefault();

				if (productInfo == null)
					return null;

                // Activator chooses the DeviceInfoType constructor that fits these six arguments,
                // which is the six-parameter constructor in this class.
                return (DeviceInfo) Activator.CreateInstance(
					productInfo.DeviceInfoType,
					productInfo,
					manufacturerData.Serial,
					manufacturerData.Fw,
					manufacturerData.Hw,
					leDevice,
					bleService );
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to make DeviceInfo instance.", ex);
			}
		}

		/// <summary>
		/// Builds a demo instance through the one-argument ProductInfo constructor of the product's
		/// DeviceInfoType.
		/// </summary>
		public static DeviceInfo GetOfflineDevice(ProductInfo productInfo)
		{
			try
			{
				return (DeviceInfo)Activator.CreateInstance(productInfo.DeviceInfoType,productInfo);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to make DeviceInfo instance.", ex);
			}
		}

		/// <summary>
		/// After this runs, HasPendingConfiguration returns false until the eConnect flag is set
		/// again.
		/// </summary>
		public void ClearPendingConfiguration()
		{
			EConnectDeviceInformation.ConfiurationChanged = false;
		}
		
		/// <summary>
		/// Selection is lazy, so the property values are read when the caller enumerates the
		/// result. The rows follow reflection order and are not sorted, and a null value becomes an
		/// empty string.
		/// </summary>
		public IEnumerable<DeviceInfoDisplayProperty> GetScannerDisplayProperties()
		{
			return GetType()
			.GetRuntimeProperties()
			.Where(pi => pi.GetCustomAttribute<ScannerDisplayAttribute>() != null)
			.Select(pi =>
			{
				var value = pi.GetValue(this);
			    return new DeviceInfoDisplayProperty
			    {
			        Key = pi.Name,
					Value = value != null ? value.ToString() : "",
			        IsKeyVisible = pi.GetCustomAttribute<ScannerDisplayAttribute>().IsKeyVisible
			    };
			});
		}
        
		/// <summary>
		/// The first DeviceRootDisplay attribute on a property creates that property's row. Any
		/// further attributes on the same property only add their ShowForProductId to that row. The
		/// rows are then sorted by Order; for example, IMEI_NUMBER with Order 15 and product 24
		/// falls between SERIAL_NUMBER at 10 and FIRMWARE_VERSION at 20, and its list is [24].
		/// </summary>
		public IEnumerable<DeviceInfoDisplayProperty> GetDeviceRootDisplayProperties()
		{
            List<DeviceInfoDisplayProperty> deviceInfoDisplayProperties = new List<DeviceInfoDisplayProperty>();
			GetType()
			.GetRuntimeProperties().ToList()
			.ForEach(pi => {
                var rootDisplayAttributes = pi.GetCustomAttributes<DeviceRootDisplayAttribute>().ToList();
                rootDisplayAttributes.ForEach(attr =>
				{ 
                    if (rootDisplayAttributes.IndexOf(attr) == 0)
                    {
						var value2 = pi.GetValue(this);
                        deviceInfoDisplayProperties.Add(new DeviceInfoDisplayProperty
                        {
                            Key = attr.Value,
							Value = value2 != null ? value2.ToString() : "",
                            LocalizeValue = attr.LocalizeValue,
                            IsKeyVisible = true,
                            Order = attr.Order,
							ShowForProductIDS = attr.ShowForProductId == 0 ? null : new List<int>() { attr.ShowForProductId }
                        });
                    }
                    else
                    {
                        // Last() is the row added for the current property, because rows are
                        // appended in property order. Last() returns a copy of the struct, but the
                        // list is shared by reference, so Add updates the stored row. If the row's
                        // list is null, the extra id is dropped.
                        deviceInfoDisplayProperties.Last().ShowForProductIDS?.Add(attr.ShowForProductId);
                    }
                });
			});
			// OrderBy is stable, so rows with equal Order keep their reflection order.
			return deviceInfoDisplayProperties.OrderBy(dp => dp.Order).ToList();
		}

        /// <summary>
        /// Builds crash-report rows for any object from its CrashInfo-tagged properties, using the
        /// attribute's key rather than the property name.
        /// </summary>
        private IEnumerable<DeviceInfoDisplayProperty> GetCrashInfoProperties(Object o)
        {
            return o.GetType()
            .GetRuntimeProperties()
            .Where(pi => pi.GetCustomAttribute<CrashInfoAttribute>() != null)
            .Select(pi =>
            {
                var crashAttribute = pi.GetCustomAttribute<CrashInfoAttribute>();
                var value = pi.GetValue(o);
                return new DeviceInfoDisplayProperty
                {
                    Key = crashAttribute.Key,
                    Value = value != null ? value.ToString() : "",
                    IsKeyVisible = true
                };
            });
        }

        public IEnumerable<DeviceInfoDisplayProperty> GetCrashInfoProperties()
        {
            // The device's rows come first, followed by ProductInfo's rows, such as ProductName.
            // ProductInfo must be non-null, and the result is lazy, so the values are read when
            // the caller enumerates it.
            return GetCrashInfoProperties(this).Concat(GetCrashInfoProperties(ProductInfo));
        }
    }
}

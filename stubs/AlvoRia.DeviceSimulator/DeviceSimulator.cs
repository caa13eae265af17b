// Device stand-in: loads the fire/alarm devices listed in devices.json, which the Plugin.BLE and
// Android USB manager stand-ins offer to the app, because no real device can be had here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace AlvoRia.DeviceSimulator
{
    public static class DeviceSimulator
    {
        public const string FileName = "devices.json";

        private static readonly object sync = new object();
        private static IReadOnlyList<SimulatedDevice> devices;

        /// <summary>
        /// The devices of the default file, loaded once and shared by every caller in the process,
        /// so a device keeps its memory across scans and across the BLE and USB stand-ins.
        /// </summary>
        public static IReadOnlyList<SimulatedDevice> Devices
        {
            get
            {
                lock (sync)
                {
                    return devices ??= Load();
                }
            }
        }

        public static IEnumerable<SimulatedDevice> BleDevices => Devices.Where(d => !d.IsUsb);

        public static IEnumerable<SimulatedDevice> UsbDevices => Devices.Where(d => d.IsUsb);

        /// <summary>
        /// Reads a device file into new devices. Without a path: devices.json beside the running
        /// program, else beside this assembly.
        /// </summary>
        public static IReadOnlyList<SimulatedDevice> Load(string path = null)
        {
            path ??= new[] { AppContext.BaseDirectory, Path.GetDirectoryName(typeof(DeviceSimulator).Assembly.Location) }
                .Where(dir => !string.IsNullOrEmpty(dir))
                .Select(dir => Path.Combine(dir, FileName))
                .FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("No " + FileName + " found beside the program", FileName);

            using var json = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            return json.RootElement.GetProperty("devices").EnumerateArray().Select(e => new SimulatedDevice(ReadSpec(e))).ToList();
        }

        private static DeviceSpec ReadSpec(JsonElement e)
        {
            string Str(string name, string fallback = null) => e.TryGetProperty(name, out var p) ? p.ToString() : fallback;
            int Int(string name, int fallback) => e.TryGetProperty(name, out var p) ? ParseInt(p.ToString()) : fallback;
            bool Bool(string name) => e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.True;
            byte[] Bytes(string name) => e.TryGetProperty(name, out var p) ? ParseBytes(p, hex: true) : null;

            var spec = new DeviceSpec
            {
                Name = Str("name") ?? throw new FormatException("A device needs a name"),
                ProductId = Int("productId", -1),
                Serial = Str("serial", "000000"),
                Firmware = Version.Parse(Str("firmware", "1.10")),
                Hardware = Int("hardware", 1),
                Rssi = Int("rssi", -60),
                IsUsb = string.Equals(Str("transport", "ble"), "usb", StringComparison.OrdinalIgnoreCase),
                Layout = Int("advertisement", 3),
                VendorId = Int("vendorId", 59910),
                BleBootloader = Bool("bleBootloader"),
                InBootloader = Bool("inBootloader"),
                Password = Str("password", ""),
                Mac = Bytes("mac"),
                ManufacturerData = Bytes("manufacturerData"),
                Status = Bytes("status"),
                LearnFloors = Int("learnFloors", 3),
                Parameters = ReadParameters(e, "parameters"),
                CanParameters = ReadParameters(e, "canParameters")
            };
            spec.Family = e.TryGetProperty("family", out var family)
                ? Enum.Parse<DeviceFamily>(family.GetString(), true)
                : FamilyOf(spec.ProductId) ?? throw new FormatException($"{spec.Name}: no family given and product id {spec.ProductId} has no known one");
            if (e.TryGetProperty("bootloader", out var bl))
            {
                spec.BootloaderType = bl.TryGetProperty("type", out var t) ? (byte)t.GetInt32() : spec.BootloaderType;
                spec.BootloaderVersion = bl.TryGetProperty("version", out var v) ? Version.Parse(v.GetString()) : spec.BootloaderVersion;
                spec.BootloaderModel = bl.TryGetProperty("model", out var m) ? (byte)m.GetInt32() : spec.BootloaderModel;
            }
            return spec;
        }

        /// <summary>Command set by the product ids the app's product classes declare.</summary>
        private static DeviceFamily? FamilyOf(int productId) => productId switch
        {
            24 or 27 => DeviceFamily.SL6,
            19 or 21 or 23 or 34 => DeviceFamily.MX,
            45 or 47 or 49 or 68 or 69 or 70 => DeviceFamily.FDT,
            _ => null
        };

        /// <summary>Keys are parameter ids (decimal or 0x hex); a string value is Latin-1 text, an array raw bytes.</summary>
        private static Dictionary<int, byte[]> ReadParameters(JsonElement e, string name)
        {
            var result = new Dictionary<int, byte[]>();
            if (e.TryGetProperty(name, out var map))
            {
                foreach (var p in map.EnumerateObject())
                {
                    result[ParseInt(p.Name)] = ParseBytes(p.Value, hex: false);
                }
            }
            return result;
        }

        private static int ParseInt(string s) => s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? int.Parse(s.Substring(2), NumberStyles.HexNumber)
            : int.Parse(s, CultureInfo.InvariantCulture);

        private static byte[] ParseBytes(JsonElement value, bool hex)
        {
            if (value.ValueKind == JsonValueKind.Array)
            {
                return value.EnumerateArray().Select(b => (byte)b.GetInt32()).ToArray();
            }
            var s = value.GetString() ?? "";
            if (!hex)
            {
                return Encoding.Latin1.GetBytes(s);
            }
            var digits = new string(s.Where(Uri.IsHexDigit).ToArray());
            return Enumerable.Range(0, digits.Length / 2).Select(i => Convert.ToByte(digits.Substring(2 * i, 2), 16)).ToArray();
        }

        /// <summary>Manufacturer data built from the device's fields, for entries that do not list the bytes.</summary>
        internal static byte[] Advert(DeviceSpec spec) => ManufacturerDataLayout.Build(spec.Layout, spec.VendorId, spec.ProductId,
            spec.Firmware, spec.Hardware, spec.Serial, spec.BleBootloader, false);
    }

    internal class DeviceSpec
    {
        public string Name;
        public DeviceFamily Family;
        public int ProductId;
        public string Serial;
        public Version Firmware;
        public int Hardware;
        public int Rssi;
        public bool IsUsb;
        public int Layout;
        public int VendorId;
        public bool BleBootloader;
        public bool InBootloader;
        public string Password;
        public byte[] Mac;
        public byte[] ManufacturerData;
        public byte[] Status;
        public int LearnFloors;
        public byte BootloaderType = 2;
        public Version BootloaderVersion = new Version(1, 4, 0);
        public byte BootloaderModel = 2;
        public Dictionary<int, byte[]> Parameters;
        public Dictionary<int, byte[]> CanParameters;
    }
}

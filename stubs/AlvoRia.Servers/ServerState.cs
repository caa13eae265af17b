// Stand-in for the data kept by the maker's servers (eConnect accounts, companies, devices,
// configurations, bookmarks; website documents; firmware and force-update settings), which can't be
// had here. Loaded from Data/seed.json, or from a state file that keeps what the app sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AlvoRia.Servers
{
    public class ServerState
    {
        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
        public List<CompanyRecord> Companies { get; set; } = new List<CompanyRecord>();
        public List<DeviceRecord> Devices { get; set; } = new List<DeviceRecord>();
        public List<BookmarkRecord> Bookmarks { get; set; } = new List<BookmarkRecord>();
        public List<MailRecord> Outbox { get; set; } = new List<MailRecord>();
        public List<DocumentRecord> Documents { get; set; } = new List<DocumentRecord>();
        public BasicCredentials WebsiteApi { get; set; } = new BasicCredentials();
        public BasicCredentials FirmwareApi { get; set; } = new BasicCredentials();
        public ForceUpdateRecord ForceUpdate { get; set; } = new ForceUpdateRecord();

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true, PropertyNameCaseInsensitive = true };

        public static ServerState Load(string path) => JsonSerializer.Deserialize<ServerState>(File.ReadAllText(path), Options);

        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(this, Options));
            File.Move(temp, path, true);
        }

        public UserRecord FindUser(string email) =>
            email == null ? null : Users.FirstOrDefault(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));

        public CompanyRecord FindCompany(int? id) => id == null ? null : Companies.FirstOrDefault(c => c.Id == id);

        public DeviceRecord FindDevice(int productId, string serialNumber) =>
            Devices.FirstOrDefault(d => d.ProductId == productId && SameSerial(d.SerialNumber, serialNumber));

        /// <summary>
        /// Numeric serials match whatever their zero padding ("123" is "000123", as the app pads
        /// them); any other serial matches by its text, case ignored.
        /// </summary>
        public static bool SameSerial(string a, string b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            a = a.Trim();
            b = b.Trim();
            if (a.Length > 0 && b.Length > 0 && a.All(char.IsAsciiDigit) && b.All(char.IsAsciiDigit))
            {
                return a.TrimStart('0') == b.TrimStart('0');
            }
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class UserRecord
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// The company shown as the user's own; CompanyIds are all the companies the user works for.
        /// </summary>
        public int? CompanyId { get; set; }
        public List<int> CompanyIds { get; set; } = new List<int>();
        public string LastClient { get; set; }
        public DateTime? LastSignInUtc { get; set; }
    }

    public class CompanyRecord
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public AddressRecord Address { get; set; } = new AddressRecord();
    }

    public class AddressRecord
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
    }

    public class DeviceRecord
    {
        public int ProductId { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// Null while no company owns the device: then any signed-in user may read and set it.
        /// </summary>
        public int? CompanyId { get; set; }
        public AddressRecord Address { get; set; } = new AddressRecord();
        public string Note { get; set; }
        public string PhoneNumber { get; set; }
        public string Imei { get; set; }
        public int HardwareVersion { get; set; }
        public int SoftwareVersionMajor { get; set; }
        public int SoftwareVersionMinor { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedUtc { get; set; }
        public CoordinatesRecord Coordinates { get; set; }
        public bool ConfigChanged { get; set; }
        public string ConfigChangeDateTimeUtc { get; set; }
        public List<ControlRecord> Controls { get; set; } = new List<ControlRecord>();
    }

    public class CoordinatesRecord
    {
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Range { get; set; }
        public int GeocodeStatus { get; set; }
    }

    public class ControlRecord
    {
        public int ControlId { get; set; }
        public JsonNode ControlData { get; set; }
    }

    public class BookmarkRecord
    {
        public string Email { get; set; }
        public int UnitTypeId { get; set; }
        public string Data { get; set; }
    }

    public class MailRecord
    {
        public string To { get; set; }
        public string LangCode { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public DateTime SentUtc { get; set; }
    }

    public class DocumentRecord
    {
        public string ArticleNumber { get; set; }
        public string Category { get; set; }
        public string Language { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// File name in the data folder's Documents folder.
        /// </summary>
        public string File { get; set; }
    }

    public class BasicCredentials
    {
        public string User { get; set; }
        public string Password { get; set; }
    }

    public class ForceUpdateRecord
    {
        public string ForceUpgradeVersionIOS { get; set; }
        public string ForceUpgradeVersionAndroid { get; set; }
        public string ForceUpgradeUrlIOS { get; set; }
        public string ForceUpgradeUrlAndroid { get; set; }
        public string ForceUpgradeFallbackUrlAndroid { get; set; }
    }
}

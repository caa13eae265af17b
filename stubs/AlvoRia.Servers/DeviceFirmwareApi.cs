// Stand-in for the maker's device firmware API, which can't be had here. It answers
// DeviceFirmwareApi: GET {url}/Firmware/{device name} with Basic authorization gives the files of
// Data/Firmware/{device name}/ as [{ name, downloadUrl, downloadUrlExpiration }]; each download URL
// is signed and runs out after an hour, like a storage link, and needs no authorization.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace AlvoRia.Servers
{
    internal class DeviceFirmwareApi
    {
        const string ListPrefix = "/firmware-api/Firmware/", FilePrefix = "/firmware-api/files/";
        static readonly TimeSpan LinkLifetime = TimeSpan.FromHours(1);

        readonly ServerHost host;
        readonly byte[] signingKey = RandomNumberGenerator.GetBytes(32);

        public DeviceFirmwareApi(ServerHost host)
        {
            this.host = host;
        }

        string FirmwareFolder(string deviceName) => Path.Combine(host.DataFolder, "Firmware", deviceName);

        public Reply Handle(Exchange x)
        {
            if (x.Method != "GET")
            {
                return Reply.Text(405, "GET only");
            }
            if (x.Path.StartsWith(ListPrefix, StringComparison.Ordinal))
            {
                return List(x, ServerHost.SafeName(x.Path.Substring(ListPrefix.Length)));
            }
            if (x.Path.StartsWith(FilePrefix, StringComparison.Ordinal))
            {
                var parts = x.Path.Substring(FilePrefix.Length).Split('/');
                return parts.Length == 2 ? Download(x, ServerHost.SafeName(parts[0]), ServerHost.SafeName(parts[1])) : Reply.Text(404, "No such file");
            }
            return Reply.Text(404, "Expected " + ListPrefix + "{device name}");
        }

        /// <summary>
        /// A device name without a folder has no firmware: an empty list.
        /// </summary>
        Reply List(Exchange x, string deviceName)
        {
            var denied = ServerHost.CheckBasicAuth(x, host.State.FirmwareApi, "firmware");
            if (denied != null)
            {
                return denied;
            }
            if (deviceName == null)
            {
                return Reply.Text(404, "Device name missing");
            }
            var folder = FirmwareFolder(deviceName);
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
            var expires = DateTimeOffset.UtcNow.Add(LinkLifetime);
            return Reply.Json(200, new JsonArray(files.Select(file => (JsonNode)new JsonObject
            {
                ["name"] = file,
                ["downloadUrl"] = $"{host.BaseUrl}{FilePrefix}{Uri.EscapeDataString(deviceName)}/{Uri.EscapeDataString(file)}"
                    + $"?expires={expires.ToUnixTimeSeconds()}&signature={Sign(deviceName, file, expires.ToUnixTimeSeconds())}",
                ["downloadUrlExpiration"] = expires.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
            }).ToArray()));
        }

        Reply Download(Exchange x, string deviceName, string file)
        {
            if (deviceName == null || file == null)
            {
                return Reply.Text(404, "No such file");
            }
            if (!long.TryParse(x.Query["expires"], NumberStyles.Integer, CultureInfo.InvariantCulture, out long expires)
                || x.Query["signature"] != Sign(deviceName, file, expires))
            {
                return Reply.Text(403, "Not a download link of this server");
            }
            if (DateTimeOffset.FromUnixTimeSeconds(expires) < DateTimeOffset.UtcNow)
            {
                return Reply.Text(403, "The download link has run out");
            }
            var path = Path.Combine(FirmwareFolder(deviceName), file);
            return File.Exists(path) ? Reply.Bytes(File.ReadAllBytes(path), "application/octet-stream") : Reply.Text(404, "No such file");
        }

        string Sign(string deviceName, string file, long expires) =>
            Convert.ToHexString(HMACSHA256.HashData(signingKey, Encoding.UTF8.GetBytes($"{deviceName}/{file}/{expires}"))).ToLowerInvariant();
    }
}

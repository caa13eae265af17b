/*
 * Fetches the firmware list for a device as JSON from a configured server, authenticating with
 * HTTP Basic credentials, and downloads firmware images with progress reporting. Both calls
 * require internet access according to the cloud connectivity service.
 */
using Newtonsoft.Json;
using AlvoRia.Models.DeviceFirmware;
using ValviMex.CloudConnectivity.Abstract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceFirmware.Api
{
    public class DeviceFirmwareApi : IDeviceFirmwareApi
    {
        DeviceFirmwareApiConfig config;
        ICloudConnectivity cloudConnectivity;
        /// <summary>
        /// 10,000 ms, that is 10 seconds per list request.
        /// </summary>
        const int timeoutMS = 10 * 1000;

        private string url { get { return config.Url; } }
        private string username { get { return config.Username; } }
        private string password { get { return config.Password; } }

        private string authorization
        {
            get
            {
                // Builds the HTTP Basic credential: username and password are joined with a colon,
                // encoded as ISO-8859-1 and then Base64-encoded. It is rebuilt from the config on
                // every read.
                return Convert.ToBase64String(
                    Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
            }
        }

        public DeviceFirmwareApi(DeviceFirmwareApiConfig config, ICloudConnectivity cloudConnectivity)
        {
            this.config = config;
            this.cloudConnectivity = cloudConnectivity;
        }

        public async Task<List<DeviceFirmwareItem>> GetDeviceFirmware(string deviceName, int blType)
        {
            // The internet check throws a plain Exception outside the try block, so it is not
            // turned into a WebException.
            if (cloudConnectivity.NetworkAccess != NetworkAccess.Internet) throw new Exception("No internet access");

            try
            {
                HttpWebRequest? request = null;
                // Example: for the device name MX3, blType 2 requests {url}/Firmware/MX3, while
                // blType 3 requests {url}/Firmware/MX3-p2.
                if (blType <= 2)
                {
                    request = (HttpWebRequest?)WebRequest.Create($"{url}/Firmware/{deviceName}");
                } 
                else
                {
                    request = (HttpWebRequest?)WebRequest.Create($"{url}/Firmware/{deviceName}-p2");
                }
                
                request.Timeout = timeoutMS;
                request.Headers.Add(HttpRequestHeader.Authorization, $"Basic {authorization}");
                request.Accept = "application/json";
                request.Proxy = null;

                var response = await request.GetResponseAsync();
                // A non-OK status is thrown as a WebException and then caught below.
                if (((HttpWebResponse)response).StatusCode != HttpStatusCode.OK) throw new WebException();
                using (var stream = response.GetResponseStream())
                {
                    var serializer = new JsonSerializer();
                    using (var reader = new StreamReader(stream))
                    using (var json = new JsonTextReader(reader))
                    {
                        var results = serializer.Deserialize<List<DeviceFirmwareItem>>(json);
                        response.Close();
                        stream.Flush();
                        stream.Close();
                        reader.Close();
                        json.Close();

                        return results;
                    }
                }
            }
            catch (Exception)
            {                
                // Any failure, whether from the request, the status check or the JSON parsing,
                // reaches the caller as an empty WebException, and the cause is dropped.
                throw new WebException();
            }
        }

        /// <summary>
        /// The url parameter hides the private url property, so this method downloads from the
        /// address it is given, not from the configured server.
        /// </summary>
        public async Task<byte[]?> DownloadDeviceFirmware(string url, Action<int> progress)
        {
            if (cloudConnectivity.NetworkAccess != NetworkAccess.Internet) throw new Exception("No internet access");

            using (var webClient = new WebClient())
            {
                DownloadProgressChangedEventHandler progressChanged = (s, e) =>
                {
                    // Progress is reported as a percentage, and only when a callback is supplied.
                    if (progress != null)
                    {
                        progress(e.ProgressPercentage);
                    }
                };

                try
                {
                    webClient.DownloadProgressChanged += progressChanged;

                    byte[] results = await webClient.DownloadDataTaskAsync(url);
                    // The progress handler is removed on both success and failure before the
                    // client is disposed.
                    webClient.DownloadProgressChanged -= progressChanged;

                    return results;
                }
                catch (Exception)
                {
                    webClient.DownloadProgressChanged -= progressChanged;
                    // Download failures return null instead of throwing. Only the internet check
                    // throws.
                    return null;
                }
            }
        }
    }
}

/*
 * Fetches force-update attributes by sending a JSON GET to the configured address, with a
 * 10-second timeout.
 */
using Newtonsoft.Json;
using AlvoRia.Models.ForceUpdate;
using AlvoRia.Services.ForceUpdate.Api;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceFirmware.Api
{
    public class ForceUpdateApi : IForceUpdateApi
    {
        ForceUpdateApiConfig config;
        const int timeoutMS = 10 * 1000;

        private string url { get { return config.Url; } }

        public ForceUpdateApi(ForceUpdateApiConfig config)
        {
            this.config = config;
        }

        public async Task<ForceUpdateResult?> GetForceUpdateAttributes()
        {
            try
            {
                // The configured URL is used as is, and this request sends no authorization
                // header.
                var request = (HttpWebRequest?)WebRequest.Create($"{url}");
                request.Timeout = timeoutMS;                
                request.Accept = "application/json";
                request.Proxy = null;

                var response = await request.GetResponseAsync();

                // A non-OK status is thrown here and then caught below.
                if (((HttpWebResponse)response).StatusCode != HttpStatusCode.OK) throw new WebException();

                using (var stream = response.GetResponseStream())
                {
                    var serializer = new JsonSerializer();
                    using (var reader = new StreamReader(stream))
                    using (var json = new JsonTextReader(reader))
                    {
                        var results = serializer.Deserialize<ForceUpdateResult>(json);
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
                // Every failure, including a non-OK status, a timeout or bad JSON, reaches the
                // caller as an empty WebException. There is no internet-access check here, unlike
                // DeviceFirmwareApi.
                throw new WebException();
            }
        }
    }
}

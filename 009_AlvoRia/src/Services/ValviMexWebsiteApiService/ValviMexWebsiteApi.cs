/*
 * Fetches document lists for an article number, category and language from a web endpoint using
 * HTTP basic authentication. Results are cached in memory. GetDocuments looks for a cache entry
 * matching all three keys. On a miss it fetches JSON from the remote URL, deserializes it into
 * DocumentInfo items and appends a cache entry. The shown code only adds entries, never removes
 * them. Remote calls throw when there is no internet access, the status is not OK, or the request
 * or response is not HTTP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ValviMex.CloudConnectivity.Abstract;
using AlvoRia.Services.IO;

namespace AlvoRia.Services.ValviMexWebsiteApiService
{
    public class ValviMexWebsiteApi : IValviMexWebsiteApi
    {
        private IFileSystemService fileSystemService;
        private ICloudConnectivity cloudConnectivity;
        private ValviMexWebsiteApiConfig config;
        /// <summary>
        /// Assigned to WebRequest.Timeout, which counts milliseconds: 10 seconds.
        /// </summary>
        private const int TimeoutMs = 10000;

        internal List<RequestResultCache> requestResultCaches;
        private string url => config.Url;
        private string user => config.User;
        private string password => config.Password;
        /// <summary>
        /// Recomputed on every use: "user:password" is encoded as ISO-8859-1 bytes and then Base64,
        /// the form the Basic scheme expects.
        /// </summary>
        private string authorization => Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes($"{user}:{password}"));

        public ValviMexWebsiteApi(IFileSystemService fileSystemService,
            ICloudConnectivity cloudConnectivity, ValviMexWebsiteApiConfig config)
        {
            this.fileSystemService = fileSystemService;
            this.cloudConnectivity = cloudConnectivity;
            this.config = config;
            this.requestResultCaches = new List<RequestResultCache>();
        }

        public async Task<IEnumerable<DocumentInfo>> GetDocuments(string articleNumber, string category, string language)
        {
            // The filter is a deferred LINQ query, so it is evaluated again after a fetch adds an
            // entry.
            var filteredCache = GetFilteredCache(articleNumber, category, language);

            // if filtered cache is empty, docs need to be requested 
            if(filteredCache.Count() == 0)
            {
                await GetDocumentsFromRemoteAndCache(articleNumber, category, language);
            }
            // Worked case: the first call with ("123", "manual", "en") misses, fetches and caches.
            // First() then re-runs the query and finds the new entry, and an identical later call
            // is served without a request.
            return filteredCache.First().DocumentInfos;
        }

        private IEnumerable<RequestResultCache> GetFilteredCache(string articleNumber, string category, string language)
            => requestResultCaches.Where(x => x.ArticleNumber == articleNumber && x.Category == category && x.Language == language);
        
        internal async Task GetDocumentsFromRemoteAndCache(string articleNumber, string category, string language)
        {
            var docInfos = await GetDocumentsFromRemote(articleNumber, category, language);
            var req = new RequestResultCache()
            {
                ArticleNumber = articleNumber,
                Category = category,
                Language = language,
                DocumentInfos = docInfos.ToList()
            };
            requestResultCaches.Add(req);
        }

        internal async Task<IEnumerable<DocumentInfo>> GetDocumentsFromRemote(string articleNumber, string category, string language)
        {
            // Checked before any request is built, so an offline call throws at once.
            if (cloudConnectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new Exception("No internet access");
            }

            // Url is a format string: {0} receives the language, {1} the article number and {2}
            // the category.
            var req = WebRequest.Create(string.Format(url, language, articleNumber, category));
            req.Timeout = TimeoutMs;
            if (req is HttpWebRequest httpReq)
            {
                httpReq.Headers.Add(HttpRequestHeader.Authorization, "Basic " + this.authorization);
                httpReq.Accept = "application/json";
                var resp = await httpReq.GetResponseAsync();
                if (resp is HttpWebResponse httpResp)
                {
                    // Any status other than 200 OK ends the call with an empty WebException.
                    if (httpResp.StatusCode != HttpStatusCode.OK)
                    {
                        throw new WebException();
                    }
                    using (Stream respStream = resp.GetResponseStream())
                    {
                        JsonSerializer ser = new JsonSerializer();
                        using (var sr = new StreamReader(respStream))
                        using (var jsonTextReader = new JsonTextReader(sr))
                        {
                            // Deserializes straight from the response stream through a
                            // JsonTextReader, without first reading the body into a string.
                            return ser.Deserialize<IEnumerable<DocumentInfo>>(jsonTextReader);
                        }
                    }
                }

                // Reached only when the response is not an HttpWebResponse.
                throw new Exception("Webrequest is not HttpWebResponse");
            }
            else
            {
                throw new Exception("Webrequest is not HttpWebRequest");
            }
        }
    }

    /// <summary>
    /// Holds the URL format string and the basic-auth credentials that ValviMexWebsiteApi reads on
    /// each request.
    /// </summary>
    public class ValviMexWebsiteApiConfig
    {
        public string Url { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        
        public ValviMexWebsiteApiConfig(string url, string user, string password)
        {
            this.Url = url;
            this.User = user;
            this.Password = password;
        }
    }
}

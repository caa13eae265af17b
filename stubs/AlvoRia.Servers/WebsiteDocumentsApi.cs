// Stand-in for the maker's website documents API (product manuals and certificates as PDF), which
// can't be had here. It answers ValviMexWebsiteApi: GET {0}/{1}/{2} = language/article number/
// category with Basic authorization, a JSON array of { Name, Url }, and serves the PDF files.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace AlvoRia.Servers
{
    internal class WebsiteDocumentsApi
    {
        const string ListPrefix = "/website/api/documents/", FilePrefix = "/website/files/";
        /// <summary>
        /// Documents missing in the asked language are given in this one, if there.
        /// </summary>
        const string FallbackLanguage = "en";

        readonly ServerHost host;

        public WebsiteDocumentsApi(ServerHost host)
        {
            this.host = host;
        }

        public Reply Handle(Exchange x)
        {
            if (x.Method != "GET")
            {
                return Reply.Text(405, "GET only");
            }
            if (x.Path.StartsWith(FilePrefix, StringComparison.Ordinal))
            {
                var name = ServerHost.SafeName(x.Path.Substring(FilePrefix.Length));
                var path = name == null ? null : Path.Combine(host.DataFolder, "Documents", name);
                return path != null && File.Exists(path) ? Reply.Bytes(File.ReadAllBytes(path), "application/pdf") : Reply.Text(404, "No such document");
            }
            var parts = x.Path.StartsWith(ListPrefix, StringComparison.Ordinal)
                ? x.Path.Substring(ListPrefix.Length).Split('/').Select(Uri.UnescapeDataString).ToArray()
                : Array.Empty<string>();
            if (parts.Length != 3)
            {
                return Reply.Text(404, "Expected " + ListPrefix + "{language}/{article number}/{category}");
            }
            var denied = ServerHost.CheckBasicAuth(x, host.State.WebsiteApi, "documents");
            if (denied != null)
            {
                return denied;
            }
            string language = parts[0], article = parts[1], category = parts[2];
            var matching = host.State.Documents.Where(d => Same(d.ArticleNumber, article) && Same(d.Category, category)).ToList();
            var chosen = matching.Where(d => Same(d.Language, language)).ToList();
            if (chosen.Count == 0)
            {
                chosen = matching.Where(d => Same(d.Language, FallbackLanguage)).ToList();
            }
            return Reply.Json(200, new JsonArray(chosen.Select(d => (JsonNode)new JsonObject
            {
                ["Name"] = d.Name,
                ["Url"] = host.BaseUrl + FilePrefix + Uri.EscapeDataString(d.File)
            }).ToArray()));
        }

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}

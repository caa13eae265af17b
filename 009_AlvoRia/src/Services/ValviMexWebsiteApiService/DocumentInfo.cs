/*
 * Holds a document's name and URL, read from the JSON keys "Name" and "Url".
 */
using Newtonsoft.Json;

namespace AlvoRia.Services.ValviMexWebsiteApiService
{
    public class DocumentInfo
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Url")]
        public string Url { get; set; }
    }    
}

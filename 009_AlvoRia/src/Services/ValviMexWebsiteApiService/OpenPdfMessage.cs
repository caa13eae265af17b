/*
 * Carries a document's name and URL, with no behavior.
 */
namespace AlvoRia.Services.ValviMexWebsiteApiService
{
    public class OpenPdfMessage
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }    
}

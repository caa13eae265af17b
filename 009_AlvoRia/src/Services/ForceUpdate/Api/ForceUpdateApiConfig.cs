/*
 * Holds the force-update API URL passed to its constructor; Url stays settable afterwards.
 */
using AlvoRia.Services.ForceUpdate;

namespace AlvoRia.Services.ForceUpdate.Api
{
    public class ForceUpdateApiConfig
    {
        public string Url { get; set; }

        public ForceUpdateApiConfig(string url)
        {
            Url = url;
        }
    }
}

/*
 * Two plain data holders for forced app upgrade information. ForceUpdateResult maps JSON fields
 * that give an iOS version and URL and an Android version and URL, plus an Android-only fallback
 * URL. ForceUpdateServiceResult holds one version, URL and fallback URL, with no platform split
 * and no JSON names, so nothing here ties it to a JSON payload.
 */
using Newtonsoft.Json;

namespace AlvoRia.Models.ForceUpdate
{
    public class ForceUpdateResult
    {
        public ForceUpdateResult()
        {
        }

        [JsonProperty(PropertyName = "forceUpgradeVersionIOS")]
        public string ForceUpgradeVersionIOS
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "forceUpgradeVersionAndroid")]
        public string ForceUpgradeVersionAndroid
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "forceUpgradeUrlIOS")]
        public string ForceUpgradeUrlIOS
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "forceUpgradeUrlAndroid")]
        public string ForceUpgradeUrlAndroid
        {
            get;
            set;
        }

        /// <summary>
        /// Only Android has a fallback URL in this model; iOS has a version and URL only.
        /// </summary>
        [JsonProperty(PropertyName = "forceUpgradeFallbackUrlAndroid")]
        public string ForceUpgradeFallbackUrlAndroid
        {
            get;
            set;
        }
    }

    public class ForceUpdateServiceResult
    {
        public ForceUpdateServiceResult()
        {
        }

        public string ForceUpgradeVersion
        {
            get;
            set;
        }

        public string ForceUpgradeUrl
        {
            get;
            set;
        }

        public string ForceUpgradeFallbackUrl
        {
            get;
            set;
        }
    }
}

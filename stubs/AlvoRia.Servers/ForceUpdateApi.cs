// Stand-in for the maker's force-update API, which can't be had here. It answers ForceUpdateApi:
// GET on the configured URL as it is, no authorization, gives the lowest app versions still allowed
// and where to update, from the server state (ForceUpdate in Data/seed.json).
using System.Text.Json.Nodes;

namespace AlvoRia.Servers
{
    internal class ForceUpdateApi
    {
        readonly ServerHost host;

        public ForceUpdateApi(ServerHost host)
        {
            this.host = host;
        }

        public Reply Handle(Exchange x)
        {
            if (x.Method != "GET")
            {
                return Reply.Text(405, "GET only");
            }
            var f = host.State.ForceUpdate ?? new ForceUpdateRecord();
            return Reply.Json(200, new JsonObject
            {
                ["forceUpgradeVersionIOS"] = f.ForceUpgradeVersionIOS,
                ["forceUpgradeVersionAndroid"] = f.ForceUpgradeVersionAndroid,
                ["forceUpgradeUrlIOS"] = f.ForceUpgradeUrlIOS,
                ["forceUpgradeUrlAndroid"] = f.ForceUpgradeUrlAndroid,
                ["forceUpgradeFallbackUrlAndroid"] = f.ForceUpgradeFallbackUrlAndroid
            });
        }
    }
}

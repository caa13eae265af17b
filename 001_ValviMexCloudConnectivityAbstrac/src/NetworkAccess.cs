/*
 * Levels of network access; Unknown is 0, so a default or unset value reads as Unknown.
 */
namespace ValviMex.CloudConnectivity.Abstract
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }
}

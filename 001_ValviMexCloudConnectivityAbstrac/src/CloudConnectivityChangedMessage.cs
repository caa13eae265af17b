/*
 * Immutable message holding one NetworkAccess value, set only by its constructor and read-only
 * afterwards.
 */
namespace ValviMex.CloudConnectivity.Abstract
{
    public class CloudConnectivityChangedMessage
    {
        public NetworkAccess NetworkAccess { get; }

        public CloudConnectivityChangedMessage(NetworkAccess networkAccess)
        {
            NetworkAccess = networkAccess;
        }
    }
}

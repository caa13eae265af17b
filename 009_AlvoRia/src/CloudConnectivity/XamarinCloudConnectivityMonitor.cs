/*
 * NetworkAccess is read from the platform at construction and again in StartMonitoring, then set
 * from each ConnectivityChanged event until StopMonitoring, after which it keeps its last value.
 * Readers of ICloudConnectivity, such as Rest before each send, see the value last stored.
 */
using ValviMex.CloudConnectivity.Abstract;
using ValviMex.MessengerHub;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace ValviMex.CloudConnectivity.Xamarin
{
    /// <summary>
    /// Follows the platform's network access and, while monitoring, publishes each change as a
    /// CloudConnectivityChangedMessage.
    /// </summary>
    public class XamarinCloudConnectivityMonitor : ICloudConnectivity
    {
        private readonly IConnectivity connectivity;
        private readonly IMessengerHub messengerHub;

        public Abstract.NetworkAccess NetworkAccess { get; private set; }

        public XamarinCloudConnectivityMonitor(IConnectivity connectivity, IMessengerHub messengerHub)
        {
            this.connectivity = connectivity;
            this.messengerHub = messengerHub;
            // Both enums give the levels the same numbers.
            NetworkAccess = (Abstract.NetworkAccess)connectivity.NetworkAccess;
        }

        public void StartMonitoring()
        {
            // Calling this twice without StopMonitoring in between adds the handler twice, so each
            // change would then be published twice.
            connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            // Read again after subscribing, so a change made while not monitoring is picked up.
            NetworkAccess = (Abstract.NetworkAccess)connectivity.NetworkAccess;
        }

        public void StopMonitoring()
        {
            connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // The value is stored before publishing, so a subscriber that reads NetworkAccess sees
            // the new level.
            NetworkAccess = (Abstract.NetworkAccess)e.NetworkAccess;
            messengerHub.Publish(this, new CloudConnectivityChangedMessage(NetworkAccess));
        }
    }
}

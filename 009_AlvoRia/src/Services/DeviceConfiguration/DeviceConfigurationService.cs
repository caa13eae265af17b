/*
 * Exposes a device's configuration items and its ConfigurationHandler. InitializeAsync subscribes
 * to BLE disconnect messages and then initializes the handler. Stopping returns a completed task,
 * so a disconnect changes nothing here, and Dispose removes the subscription.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValviMex.MessengerHub;
using AlvoRia.Messages;
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.KeepAlivePoll;

namespace AlvoRia.Services.DeviceConfiguration
{
    [DependencyRegistration(typeof(IDeviceConfigurationService), DependencyRegistrationMethod.Instance)]
    public class DeviceConfigurationService : IDeviceConfigurationService, IDisposable
    {
        /// <summary>
        /// Each event starts with an empty handler, so it is never null and can be raised without a
        /// check.
        /// </summary>
        public event System.EventHandler<int> ItemUpdated = (a, b) => { };
        public event System.EventHandler<int> ItemDeleted = (a, b) => { };
        public event System.EventHandler<int> ItemAdded = (a, b) => { };

        /// <summary>
        /// Public and mutable, next to the read-only Items view over the same list.
        /// </summary>
        public List<IDeviceConfigItem> items;
        private DeviceConfigurationConfig config;
        private readonly IMessengerHub messengerHub;

        private SubscriptionToken bleDisconnectedSubscriptionToken;

        public IReadOnlyList<IDeviceConfigItem> Items => items;

        public ConfigurationHandler ConfigurationHandler { get; private set; }

        public DeviceConfigurationService(
            IKeepAlivePollService keepAliveService,
            ConfigurationHandler configurationHandler,
            DeviceConfigurationConfig config,
            IMessengerHub messengerHub)
        {
            items = new List<IDeviceConfigItem>();
            this.config = config;
            this.messengerHub = messengerHub;
            ConfigurationHandler = configurationHandler;
        }

        public async Task InitializeAsync()
        {
            // Subscribing first means a disconnect during handler initialization is still
            // received.
            bleDisconnectedSubscriptionToken = messengerHub.Subscribe<BleDisconnectedMessage>(ComIf_Disconnected);

            await ConfigurationHandler.InitializeAsync();
        }

        public void OnItemNudged(int index)
        {
            // Do nothing
        }

        /// <summary>
        /// Returns a completed task; nothing is stopped.
        /// </summary>
        public Task StopServiceAsync() => Task.FromResult(true);

        public void Dispose()
        {
            messengerHub.Unsubscribe<BleDisconnectedMessage>(bleDisconnectedSubscriptionToken);
        }

        /// <summary>
        /// The handler is async void to fit the message callback. The catch keeps exceptions from
        /// escaping, since no caller can await an async void method.
        /// </summary>
        private async void ComIf_Disconnected(object sender, BleDisconnectedMessage e)
        {
            try
            {
                await StopServiceAsync();
            }
            catch
            {
                // Nothing we can do
            }
        }
    }
}

/*
 * Declares the steps of a BLE connection to the product, in this order: connect to the LE device,
 * look up the configured service and its Tx and Rx characteristics, turn on Rx notifications,
 * request a high connection interval, then initialize the communication interface. Each step is
 * registered with the base class's EventBuilder under a name, a flag and an async body that takes
 * a cancellation token. Later steps read what earlier ones stored on device.DeviceInfo, so
 * discovery must set RxCharacteristic before notifications can be enabled on it.
 */
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using ValviMex.Logging.NativeDebug;
using AlvoRia.ComInterfaces;
using AlvoRia.Extensions;
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;
using System;
using System.Threading.Tasks;


namespace AlvoRia.Services.DeviceConnection
{
    public class BleConnectionTaskHandler : ConnectionTaskHandler
    {
        IAdapter leAdapter;
        App.IApp app;

        public BleConnectionTaskHandler(
            App.IApp app,
            IAdapter leAdapter,
            IComIf comIf,
            IConfigModeService modeHandler,
            IProduct device,
            ISettingsService settingsService,
            ValviMex.eConnect.MobileClientApi.IEConnectMobileClientApi eConnectApi,
            ILogger logger,
            ConfigurationHandler configurationHandler
        ) :
            base(comIf, modeHandler, device, settingsService, eConnectApi, logger, configurationHandler)
        {
            this.leAdapter = leAdapter;
            this.app = app;
        }

        protected override void DeclareEvents(EventBuilder eventBuilder)
        {
            eventBuilder
                .Add("BLE_CONNECTING", true, async token => {
                    // Calls the app's RemoveBonding for this device before every connect attempt.
                    app.RemoveBonding(device.DeviceInfo);
                    await leAdapter.ConnectToDeviceAsync(device.DeviceInfo.LeDevice, ConnectParameters.None, token);
                })
                .Add("DISCOVERING_SERVICES", true, async token => {
                    // A null service ends the step with NonCriticalException; the UUID strings
                    // come from the device's BleService configuration, and Guid.Parse throws on a
                    // malformed one.
                    var service = await device.DeviceInfo.LeDevice.GetServiceAsync(Guid.Parse(device.DeviceInfo.BleService.Service.UUID), token) ?? throw new NonCriticalException("FAILED_TO_DISCOVER_SERVICES");
                    device.DeviceInfo.TxCharacteristic = await service.GetCharacteristicAsync(Guid.Parse(device.DeviceInfo.BleService.Tx.UUID));
                    device.DeviceInfo.RxCharacteristic = await service.GetCharacteristicAsync(Guid.Parse(device.DeviceInfo.BleService.Rx.UUID));
                })
                .Add("ENABLING_NOTIFICATIONS", true, async token => {
                    await device.DeviceInfo.RxCharacteristic.EnableUpdatesAsync();
                    // A fixed 200 ms pause sits between enabling and starting updates; neither of
                    // these calls receives the token.
                    await Task.Delay(200);
                    await device.DeviceInfo.RxCharacteristic.StartUpdatesAsync();
                })
                .Add("UPGRADING_PHY", true, async token => {
                    // The synchronous UpdateConnectionInterval call is wrapped in Task.Run so the
                    // step can be awaited like the others.
                    await Task.Run(() => device.DeviceInfo.LeDevice.UpdateConnectionInterval(ConnectionInterval.High));
                })
                .Add("INITIALIZING_COMIF", true, async token => {
                    await Task.Run(() => ComIf.Initialize());
                });
        }
    }
}

/*
 * Reads and writes a device's volume over a serial command interface, taking the commands, limits
 * and text key from a DeviceVolumeConfig. InitializeAsync loads the current level from the device,
 * and SetVolumeAsync stores and sends a new one, so Volume holds the last known value. On a phony
 * interface no command is sent, and Volume only reflects what was set locally, or 0 before any
 * set.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Products.Data;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceVolume
{
    [DependencyRegistration(typeof(IDeviceSetVolumeService), DependencyRegistrationMethod.HierarchicalLifetimeManager)]
    public class DeviceSetVolumeService : IDeviceSetVolumeService
    {
        private readonly IComIf comIf;
        private readonly DeviceVolumeConfig config;

        public int MinVolume => config.MinVolume;

        public int MaxVolume => config.MaxVolume;

        public int Volume { get; private set; }

        public String TextKey => config.TextKey;

        /// <summary>
        /// Both factories are read from config on every access, so each exchange uses whatever
        /// command the config's delegate returns at that moment.
        /// </summary>
        private Func<byte, SerialDataCommand> setVolumeCommand => config.SetVolumeCommand;
        private Func<SerialDataCommand<VolumeLevel>> getVolumeCommand => config.GetVolumeCommand;

        public DeviceSetVolumeService(IComIf comIf, DeviceVolumeConfig config)
        {
            this.comIf = comIf;
            this.config = config;
        }

        public async Task InitializeAsync()
        {
            if (!comIf.IsPhony)
            {
                SerialDataCommand<VolumeLevel> cmd = getVolumeCommand();
                await comIf.SendReceive(cmd, CancellationToken.None);

                Volume = cmd.GetResponse().Value;
            }
        }

        public Task StopServiceAsync()
        {
            return Task.FromResult(true);
        }

        public async Task SetVolumeAsync(int volume, CancellationToken cancellationToken)
        {
            // Volume changes before the send, so it already holds the requested value if the
            // exchange then fails.
            Volume = volume;

            if (!comIf.IsPhony)
            {
                // In the default unchecked context the cast keeps only the low 8 bits, so 300
                // would go out as 44.
                SerialDataCommand cmd = setVolumeCommand((byte)volume);
                await comIf.SendReceive(cmd, cancellationToken);
            }
        }
    }

    public class DeviceVolumeConfig
    {
        public Int32 MinVolume { get; set; }
        public Int32 MaxVolume { get; set; }
        public String TextKey { get; set; }

        public Func<SerialDataCommand<VolumeLevel>> GetVolumeCommand { get; set; }
        public Func<byte, SerialDataCommand> SetVolumeCommand { get; set; }
    }
}

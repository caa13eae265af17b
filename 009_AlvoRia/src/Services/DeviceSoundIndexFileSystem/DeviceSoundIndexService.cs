/*
 * Tracks which sound index version a device carries, loads the matching index file from this
 * assembly's embedded resources, and asks the device to play sounds.
 * ReadSoundIndexVersionFromDevice must run first. It sets SoundIndexVersion, which is 0.3 on a
 * phony connection and otherwise comes from the device's software-info reply, and copies it to the
 * product when that implements ISoundIndexContainer. LoadIdxFileAsync then builds the resource
 * name from that version and deserializes the XML into IdxFile. PlaySound does nothing when the
 * connection is phony or no play factory is configured.
 */
using ValviMex.IndexFilePicker;
using ValviMex.IndexFilePicker.Models.Serializables;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products.CommonSerialDataCommands;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceSoundIndexFileSystem
{
    [DependencyRegistration(typeof(IDeviceSoundIndexService), DependencyRegistrationMethod.HierarchicalLifetimeManager)]
    public class DeviceSoundIndexService : IDeviceSoundIndexService
    {
        private IComIf comIf;
        private Func<ReadSwInfoCommand> createReadSoundIndexVersionCommand;
        private Func<uint, SerialDataCommand> createPlaySoundFileCommand;
        private IProduct device;

        /// <inheritdoc cref="IDeviceSoundIndexService"/>
        public DeviceSoundIndexService(IComIf comIf, IProduct device, SoundIndexServiceConfig config)
        {
            this.comIf = comIf;
            this.device = device;
            createReadSoundIndexVersionCommand = config.CreateReadSoundIndexVersionCommand;
            createPlaySoundFileCommand = config.CreatePlaySoundCommand;
        }

        /// <inheritdoc cref="IDeviceSoundIndexService"/>
        public System.Version SoundIndexVersion { get; private set; }
        /// <inheritdoc cref="IDeviceSoundIndexService"/>
        public IdxFile IdxFile { get; private set; }

        /// <inheritdoc cref="IDeviceSoundIndexService"/>
        public async Task ReadSoundIndexVersionFromDevice(CancellationToken token)
        {
            if (comIf.IsPhony)
            {
                SoundIndexVersion = new Version(0, 3);
            }
            else
            {
                var command = createReadSoundIndexVersionCommand();

                await comIf.SendReceive(command, token);

                SoundIndexVersion = command.GetResponse().SwVersion;
            }

            if (device is ISoundIndexContainer container)
            {
                container.SoundIndexVersion = SoundIndexVersion;
            }
        }

        /// <inheritdoc cref="IDeviceSoundIndexService"/>
        public Task LoadIdxFileAsync()
        {
            return Task.Run(() =>
            {
                // With no version read from the device there is nothing to pick, so loading does
                // nothing.
                if (SoundIndexVersion == null)
                {
                    return;
                }

                // Skips the work when the cached file already reports the current version.
                if (IdxFile != null && IdxFile.Version == SoundIndexVersion)
                {
                    return;
                }
                
                var deserializer = new Deserializer();
                var version = this.SoundIndexVersion;
                var fileName = DeviceSoundIndexService.CreateIdxFileName(version);
                // GetResource returns null when no name matches, and GetManifestResourceStream
                // then throws ArgumentNullException, which faults the returned task.
                var resource = GetResource(fileName);

                using (var stream = GetType().Assembly.GetManifestResourceStream(resource))
                {
                    IdxFile = deserializer.DeserializeXml(stream);
                }
            });
        }

        /// <inheritdoc cref="IDeviceSoundIndexService"/>
        public Task PlaySound(File file, CancellationToken token)
        {
            if(comIf.IsPhony)
            {
                // A completed Task<bool> serves as a finished Task; no command is sent.
                return Task.FromResult(true);
            }
            if (createPlaySoundFileCommand == null)
            {
                return Task.FromResult(true);
            }

            var command = createPlaySoundFileCommand(file.UIntValue);
            return comIf.SendReceive(command, token);
        }

        private string GetResource(string fileName)
        {
            var allResources = GetType().Assembly.GetManifestResourceNames();
            // Matching is case-insensitive on the end of the full resource name; SingleOrDefault
            // throws if two resources match.
            var result = allResources.SingleOrDefault(name => name.ToLower().EndsWith(fileName.ToLower()));

            return result;
        }

        internal static string CreateIdxFileName(System.Version version)
        {
            // Major and minor are each cast to a byte and written as two uppercase hex digits.
            // Example: version 0.3 gives "WAV_0003.IDX" and 1.10 gives "WAV_010A.IDX"; parts above
            // 255 keep only their low byte.
            var versionString = BitConverter.ToString(new []{ (byte)version.Major, (byte)version.Minor }).Replace("-","");

            return $"WAV_{versionString}.IDX";
        }
    }
}

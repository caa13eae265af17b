/*
 * Writes a WAV sound file into a numbered message slot on a USB device. PushSoundFile runs a fixed
 * sequence: enter config mode, erase the slot, convert mono 16-bit audio to 8-bit, send the sample
 * count, send the file in address-tagged blocks, and leave config mode. Each device step sends a
 * command built by SoundFileConfig through usbCom.SendReceive. The first failing step raises
 * DeviceSoundFileFailed with a localized message and stops; finishing raises
 * DeviceSoundFileComplete, and DeviceSoundFileProgress reports progress per block.
 */
using System;
using ValviMex.Logging.AppCenter;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlvoRia.Services.USB;
using AlvoRia.Services.App;
using AlvoRia.ComInterfaces;
using ValviMex.Localization;

namespace AlvoRia.Services.DeviceSoundFiles
{
    [DependencyRegistration(typeof(IDeviceSoundFileService), DependencyRegistrationMethod.Singleton)]
    public class DeviceSoundFileService : IDeviceSoundFileService
    {
        private static readonly string tag = "DEVICE";

        private IApp app;
        private ILogger logger;
        private ILocalizer localizer;
        private IUSBCom usbCom;
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationToken;

        /// <summary>
        /// Replaced by a new container resolution at the start of every push, so the constructor's
        /// instance only serves until the first PushSoundFile call.
        /// </summary>
        private SoundFileConfig soundFileConfig { get; set; }

        public DeviceSoundFileService(
            IApp app,
            ILogger logger,
            IUSBCom usbCom,
            ILocalizer localizer,
            SoundFileConfig soundFileConfig)
        {
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;

            this.app = app;
            this.logger = logger;
            this.usbCom = usbCom;
            this.localizer = localizer;
            this.soundFileConfig = soundFileConfig;
        }

        public event EventHandler<double> DeviceSoundFileProgress;
        public event EventHandler DeviceSoundFileComplete;
        public event EventHandler<string> DeviceSoundFileFailed;

        /// <summary>
        /// async void, so callers cannot await it or catch its errors; results arrive only through
        /// the three events. The config is resolved again from the IoC container before any step
        /// runs.
        /// </summary>
        public async void PushSoundFile(byte[] soundFile, short selectedPosition, int productId)
        {
            // doing this to avoid sending too much information to settings view model
            soundFileConfig = app.IocManager.Resolve<SoundFileConfig>();

            logger.LogDebug(tag, $"Updating sound file. Size: {soundFile.Length}");

            try
            {
                // Each device step is preceded by a 200 ms pause.
                await Task.Delay(200);
                await EnterConfigMode(productId);
            }
            catch (Exception)
            {
                DeviceSoundFileFailed?.Invoke(this, localizer["SOUND_FILE_FAILED_TO_ENTER_CONFIG_MODE"]);
                
                return;
            }

            // erase the previous sound file
            try
            {
                await Task.Delay(200);
                await EraseSoundFile(selectedPosition);
            }
            catch (Exception)
            {
                DeviceSoundFileFailed?.Invoke(this, localizer["SOUND_FILE_FAILED_TO_ERASE"]);

                return;
            }

            // convert from 16 bit to 8 bit if needed
            try
            {
                // In the standard 44-byte WAV header, offset 32 holds block align and offset 34
                // bits per sample, so 2 and 16 mean mono 16-bit audio. If the file is too short to
                // index or the conversion throws, the error is swallowed and the file is sent
                // unchanged.
                if (Convert.ToInt16(soundFile[32]) == 2 && Convert.ToInt16(soundFile[34]) == 16)
                {
                    soundFile = Get8BitWaveFileFrom16Bit(soundFile);
                }
            }
            catch (Exception)
            {
            }

            // write message info to device
            try
            {
                await Task.Delay(200);
                // The sample count is the length after conversion minus the configured header
                // size. Example: a 1044-byte 8-bit file with FileHeaderSize 44 reports 1000.
                await WriteMessageInfo((ulong)soundFile.Length - (ulong)soundFileConfig.FileHeaderSize, (byte)selectedPosition);
            }
            catch (Exception)
            {
                DeviceSoundFileFailed?.Invoke(this, localizer["SOUND_FILE_FAILED_TO_WRITE_MESSAGE_INFO"]);

                return;
            }

            // write sound file
            try
            {
                await Task.Delay(200);
                await WriteMessageBlock(soundFile, (byte)selectedPosition);
            }
            catch (Exception)
            {
                DeviceSoundFileFailed?.Invoke(this, localizer["SOUND_FILE_FAILED_TO_WRITE_MESSAGE_BLOCK"]);

                return;
            }

            // return device in AHDLC mode
            try
            {
                await Task.Delay(200);
                // DeviceSoundFileComplete is raised only after the exit command's round trip
                // succeeds.
                await ExitConfigMode(productId);
                DeviceSoundFileComplete?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                DeviceSoundFileFailed?.Invoke(this, localizer["SOUND_FILE_FAILED_TO_EXIT_CONFIG_MODE"]);

                return;
            }
        }

        private async Task EnterConfigMode(int productId)
        {
            logger.LogDebug(tag, "Entering config mode.");

            // -1 is the same value as BootLoaderData.NO_PRODUCT_ID; throwing here makes
            // PushSoundFile report this step as failed.
            if (productId == -1)
            {
                logger.LogError(tag, "No device available.");
                throw new InvalidOperationException("No device available.");
            }

            // Each command gets a new token source stored in the shared fields; the block writer
            // relies on these fields being set just before it runs.
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
            await usbCom.SendReceive(soundFileConfig.CreateEnterConfigModeCommand(), cancellationToken);
        }

        private async Task ExitConfigMode(int productId)
        {
            logger.LogDebug(tag, "Exit config mode.");

            if (productId == -1)
            {
                logger.LogError(tag, "No device available.");
                throw new InvalidOperationException("No device available.");
            }

            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
            await usbCom.SendReceive(soundFileConfig.CreateExitConfigModeCommand(), cancellationToken);
        }

        private async Task EraseSoundFile(short selectedPosition)
        {
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
            await usbCom.SendReceive(soundFileConfig.CreateEraseVoiceMessageCommand(new byte[] { (byte)selectedPosition }), cancellationToken);
        }

        /// <summary>
        /// Payload layout: slot number, a zero byte, then the low 32 bits of the sample count, most
        /// significant byte first. Example: 1000 = 0x000003E8 gives [slot, 00, 00, 00, 03, E8].
        /// </summary>
        private async Task WriteMessageInfo(ulong sampleCount, byte selectedPosition)
        {
            var payload = new byte[] { selectedPosition, 0,
                (byte)(sampleCount >> 24),
                (byte)(sampleCount >> 16),
                (byte)(sampleCount >> 8),
                (byte)sampleCount };

            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
            await usbCom.SendReceive(soundFileConfig.CreateWriteVoiceMessageInfoCommand(payload), cancellationToken);
        }

        /// <summary>
        /// Sends one block as [slot, four big-endian address bytes, block data], using the
        /// cancellationToken field as set by the caller. Example: slot 2 at address 256 starts with
        /// 02 00 00 01 00.
        /// </summary>
        private async Task WriteMessageBlock(ulong address, byte[] segment, byte selectedPosition)
        {
            var bytesAddress = new byte[]
            {
                selectedPosition,
                (byte)(address >> 24),
                (byte)(address >> 16),
                (byte)(address >> 8),
                (byte)address
            };

            // merges together message id, address bytes and message block into one packet (array)
            var blockWriteBytes = new byte[bytesAddress.Length + segment.Length];
            Buffer.BlockCopy(bytesAddress, 0, blockWriteBytes, 0, bytesAddress.Length);
            Buffer.BlockCopy(segment, 0, blockWriteBytes, bytesAddress.Length, segment.Length);
            await usbCom.SendReceive(soundFileConfig.CreateWriteVoiceMessageBlockCommand(blockWriteBytes), cancellationToken);
        }

        private async Task WriteMessageBlock(byte[] soundFile, byte selectedPosition)
        {
            var fileSize = soundFile.Length;
            // The address is the byte offset into the whole file, header included, since the
            // entire array is split and sent.
            var address = 0;                                    // starting location of WAV file
            var fileRemainder = fileSize % soundFileConfig.MaxBlockSize;
            // Packages come from USBCom.MakePackagesOfMessage with MaxBlockSize; the loop follows
            // their order and lengths.
            var packages = USBCom.MakePackagesOfMessage(soundFile, soundFileConfig.MaxBlockSize).ToList();
            var numberOfBlocks = packages.Count;

            for (var i = 0; i < numberOfBlocks; i++)
            {
                // Progress is reported before each block, so it runs from 0 to (n-1)/n and never
                // reaches 1 here. With 4 blocks it reports 0, 0.25, 0.5 and 0.75.
                DeviceSoundFileProgress?.Invoke(this, Convert.ToDouble(i) / Convert.ToDouble(numberOfBlocks));
                logger.LogDebug("TX: " + BitConverter.ToString(packages[i]));

                try
                {
                    cancellationTokenSource = new CancellationTokenSource();
                    cancellationToken = cancellationTokenSource.Token;
                    await WriteMessageBlock((ulong)address, packages[i], selectedPosition);
                    logger.LogWarning(message: "Successfully programmed block");
                    // Advancing by each package's actual length keeps addresses correct even when
                    // a package is shorter than the others.
                    address += packages[i].Length;
                }
                catch (Exception e)
                {
                    logger.LogWarning(message: "Failed to program block");
                    // One failed block aborts the rest; PushSoundFile turns this into the
                    // write-block failure event.
                    throw e;
                }
            }
        }

        /// <summary>
        /// Converts 16-bit signed PCM to 8-bit unsigned. It divides each little-endian sample by
        /// 256, adds 128, and then patches the copied 44-byte header.
        /// </summary>
        private byte[] Get8BitWaveFileFrom16Bit(byte[] data)
        {
            var newData = data.Skip(44).ToArray();
            // Halving the sample data length drops an odd trailing byte.
            var bufferData = new byte[newData.Length / 2];
            var j = 0;
            for (var i = 0; i < bufferData.Length; i++)
            {
                // Integer division truncates toward zero. Examples: -32768 gives 0, -300 gives
                // 127, 0 gives 128 and 32767 gives 255.
                bufferData[i] = Convert.ToByte(128 + BitConverter.ToInt16(newData, j) / 256);
                j += 2;
            }

            var result = bufferData.ToList();
            result.InsertRange(0, data.Take(44).ToList());
            // Sets block align to 1 and bits per sample to 8 in the copied header.
            result[32] = 0x01;
            result[34] = 0x08;

            return result.ToArray();
        }
    }
}

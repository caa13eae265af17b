// Device stand-in: the answers a fire/alarm device gives to the app's serial protocol, bootloader
// and USB commands, from a parameter memory it keeps. No real device can be had here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AlvoRia.DeviceSimulator
{
    public partial class SimulatedDevice
    {
        private readonly byte blType;
        private readonly Version blVersion;
        private readonly byte blModel;
        private readonly Dictionary<int, byte[]> seedParameters;
        private readonly Dictionary<int, byte[]> seedCanParameters;
        private Dictionary<int, byte[]> parameters;
        private Dictionary<int, byte[]> canParameters;
        private readonly Dictionary<int, byte[]> soundFiles = new Dictionary<int, byte[]>();
        private byte[] status;
        private byte volume = 3;
        private bool restartPending;

        /// <summary>Parameter memory by 2-byte parameter id: the value bytes that follow the id.</summary>
        public IReadOnlyDictionary<int, byte[]> Parameters { get { lock (sync) return new Dictionary<int, byte[]>(parameters); } }

        /// <summary>CANopen-style memory by 3-byte id (parameter id, then index): data type byte, then the value.</summary>
        public IReadOnlyDictionary<int, byte[]> CanParameters { get { lock (sync) return new Dictionary<int, byte[]>(canParameters); } }

        /// <summary>Sound files written over USB, by message position.</summary>
        public IReadOnlyDictionary<int, byte[]> SoundFiles { get { lock (sync) return new Dictionary<int, byte[]>(soundFiles); } }

        /// <summary>Firmware bytes received by the bootloader since its last erase.</summary>
        public int FirmwareBytesWritten => image.Count;

        /// <summary>The firmware image received by the bootloader since its last erase.</summary>
        private readonly List<byte> image = new List<byte>();

        /// <summary>Status bytes of the test function status read (diagnostics); outputs and alarms change them.</summary>
        public byte[] Status { get { lock (sync) return (byte[])status.Clone(); } }

        /// <summary>GSM operators the unit finds (SL6): name, then (network id, network type) pairs.</summary>
        public IReadOnlyList<(string Name, byte[] Networks)> Operators { get; } = new[] { ("Simulated", new byte[] { 1, 2 }), ("Stand-in Mobile", new byte[] { 2, 0, 3, 1 }) };

        private int registeredOperator;

        /// <summary>How many floors a position learning run reports (IPS, FD1600).</summary>
        public int LearnFloors { get; }

        private void FactoryReset()
        {
            parameters = seedParameters.ToDictionary(p => p.Key, p => (byte[])p.Value.Clone());
            canParameters = seedCanParameters.ToDictionary(p => p.Key, p => (byte[])p.Value.Clone());
        }

        private byte[] DefaultStatus() => Family switch
        {
            // Status byte 1: interface net 0x04, mains 0x10. Byte 2: PSTN 0x08, GSM 0x10, battery
            // detected 0x20. Then ASU, battery mV (big-endian), IP status, com mode, com error.
            DeviceFamily.SL6 => new byte[] { 0x14, 0x38, 20, 0x33, 0x2C, 0, 0, 0 },
            // Byte 1: interface net 0x08, mains 0x20. Byte 2: outputs and alarm. Then ASU.
            DeviceFamily.S3000 => new byte[] { 0x28, 0x00, 20 },
            _ => new byte[] { 0x00 }
        };

        // (status byte, bit) per output number the app sends, and the alarm-ongoing bit.
        private (int Byte, byte Bit)[] Outputs => Family switch
        {
            DeviceFamily.SL6 => new[] { (0, (byte)0x20), (0, (byte)0x40), (0, (byte)0x80), (1, (byte)0x01) },
            DeviceFamily.S3000 => new[] { (0, (byte)0x40), (0, (byte)0x80), (1, (byte)0x01), (1, (byte)0x02), (1, (byte)0x04), (1, (byte)0x08) },
            _ => new[] { (0, (byte)0x08), (0, (byte)0x10), (0, (byte)0x20), (0, (byte)0x40) }
        };

        private (int Byte, byte Bit) AlarmBit => Family switch
        {
            DeviceFamily.SL6 => (1, 0x02),
            DeviceFamily.S3000 => (1, 0x10),
            _ => (0, 0x04)
        };

        private void SetStatusBit((int Byte, byte Bit) at, bool on)
        {
            if (at.Byte < status.Length)
            {
                status[at.Byte] = (byte)(on ? status[at.Byte] | at.Bit : status[at.Byte] & ~at.Bit);
            }
        }

        private static byte[][] One(byte cmd, params byte[] data) => new[] { SlFrame.Build(cmd, data) };

        private static readonly byte[][] None = new byte[0][];

        /// <summary>Command below 0x80: two data bytes; otherwise one result byte 0 (Ok).</summary>
        private static byte[][] Ack(byte cmd) => cmd < 0x80 ? One(cmd, 0, 0) : One(cmd, 0);

        /// <summary>Password entry: state at data index 2, 1 = Ok, 2 = password required.</summary>
        private byte[][] PasswordAnswer(byte cmd, byte[] d)
        {
            var given = Encoding.Latin1.GetString(d).TrimEnd('\0');
            byte state = (byte)(Password.Length == 0 || given == Password ? 1 : 2);
            return cmd < 0x80 ? One(cmd, 0, state) : One(cmd, state);
        }

        private byte[] SwVersion => new[] { (byte)FirmwareVersion.Major, (byte)Math.Max(FirmwareVersion.Minor, 0) };

        private byte[][] AnswerSl(byte cmd, byte[] d)
        {
            switch (cmd)
            {
                case 0x00: // exit config / learn mode
                case 0x03: // exit test mode
                case 0x0F: // FDT password timer keep-alive
                case 0x14: // IPS keep-alive
                case 0x1C: // FDT reset
                case 0x1F: // FDT operation mode
                case 0x20: // FDT demo recorder
                case 0x3B: // identify self
                case 0xC0: // test function login (also the test keep-alive)
                case 0xC1: // test function logout
                case 0xD5: // keep config mode alive (SL6 Plus, MX3 Plus), system trigger (FDT, FD1600)
                    return Ack(cmd);
                case 0x01: // enter config mode (password on SL6/GL6, plain on MX)
                case 0x02: // enter test mode (password on SL6 Plus)
                case 0x8F: // password check (FDT, FD1600)
                case 0xD1: // enter config mode / password (SL6 Plus, MX3 Plus, IPS)
                    return PasswordAnswer(cmd, d);
                case 0x04: // software info
                case 0x17:
                    return One(cmd, SwVersion);
                case 0x32: // sound index version
                    return One(cmd, 1, 0);
                case 0x80: // extended software info: length 4, type (1 = release), major, minor, build
                    return One(cmd, 1, (byte)FirmwareVersion.Major, (byte)Math.Max(FirmwareVersion.Minor, 0), (byte)Math.Max(FirmwareVersion.Build, 0));
                case 0x0B: // hardware type
                case 0x1B: // hardware info: product id, hardware version
                    return One(cmd, (byte)ProductId, (byte)HardwareVersion);
                case 0x05: // SL6 factory default
                case 0x30: // MX, S3000 factory default
                case 0x40: // FDT factory default
                case 0x6A: // IPS factory default
                    FactoryReset();
                    return Ack(cmd);
                case 0x0D: // FDT software update: state 0 (finished), progress 100
                    return One(cmd, 0, 100);
                case 0x3A: // FD1600 own id code
                    return One(cmd, 0, 1);
                case 0x64: // IPS temperature: stable, 21 degrees
                    return One(cmd, 1, 21);
                case 0x90:
                case 0x92:
                    return WriteParameter(cmd, d);
                case 0x91:
                case 0x93:
                    return ReadParameter(cmd, d);
                case 0xA0: // FDT unit status: temperature, light intensity
                    return One(cmd, 21, 50);
                case 0xB0: // FD1600 CAN unit check: data index 1 non-zero means available
                    return One(cmd, 1);
                case 0xC2:
                    return TestFunction(d);
                case 0xC4: // abort simulated alarm (SL6)
                case 0xC6: // abort simulated alarm (MX, S3000)
                    SetStatusBit(AlarmBit, false);
                    return Ack(cmd);
                case 0xC5: // SL6 DTMF monitor queue poll: empty
                    return Family == DeviceFamily.SL6 ? One(cmd) : None;
                case 0xD0: // connected indication; FD1600 system command (3 = factory default)
                    if (Family == DeviceFamily.FD1600 && d.Length > 0 && d[0] == 0x03)
                    {
                        FactoryReset();
                    }
                    return Ack(cmd);
                case 0xD2: // FD1600 learn mode: 0x02 = command, 0x01 = the app's acknowledge
                    return Family == DeviceFamily.FD1600 ? Fd1600Learn(d) : None;
                case 0xD3: // FD1600 enter config mode; MX3 Plus volume read
                    return Family == DeviceFamily.FD1600 ? PasswordAnswer(cmd, d) : One(cmd, volume);
                case 0xD4: // MX3 Plus volume set; FD1600 keep-alive
                    if (Family == DeviceFamily.MX && d.Length > 0)
                    {
                        volume = d[0];
                    }
                    return One(cmd, volume);
                case 0xD6: // factory default (SL6 Plus, MX3 Plus); FD1600 enter learn mode; IPS start learning
                    if (Family == DeviceFamily.FD1600)
                    {
                        return PasswordAnswer(cmd, d);
                    }
                    if (Family == DeviceFamily.IPS)
                    {
                        return IpsLearn();
                    }
                    FactoryReset();
                    return Ack(cmd);
                case 0xE3: // extended hardware info over BLE: product id, hardware, bootloader model
                    return Family == DeviceFamily.SL6 ? One(cmd, (byte)ProductId, (byte)HardwareVersion, blModel) : None;
                case 0xF2: // bootloader info over BLE: type, version
                    return Family == DeviceFamily.SL6 ? One(cmd, blType, (byte)blVersion.Major, (byte)blVersion.Minor) : None;
                case 0xF3: // enter the BLE bootloader
                    if (Family != DeviceFamily.SL6 || !SupportsBleBootloader)
                    {
                        return None;
                    }
                    Restart(true);
                    return Ack(cmd);
                default:
                    // The serial protocol has no negative answer: an unknown command goes unanswered.
                    return None;
            }
        }

        /// <summary>
        /// ValviMex style (0x90/0x91): 2-byte id, value. CANopen style (0x92/0x93): 3-byte id
        /// (parameter id, index), data type, value. A read answers id and stored bytes; the
        /// CANopen answer puts the index first. Unwritten parameters read as zeros.
        /// </summary>
        private byte[][] ReadParameter(byte cmd, byte[] d)
        {
            if (cmd == 0x93)
            {
                if (d.Length < 3)
                {
                    return None;
                }
                int key = d[0] << 16 | d[1] << 8 | d[2];
                var value = canParameters.TryGetValue(key, out var v) ? v : new byte[9];
                return One(cmd, new[] { d[2], d[0], d[1] }.Concat(value).ToArray());
            }
            if (d.Length < 2)
            {
                return None;
            }
            var stored = parameters.TryGetValue(d[0] << 8 | d[1], out var s) ? s : new byte[8];
            return One(cmd, new[] { d[0], d[1] }.Concat(stored).ToArray());
        }

        /// <summary>Stores the value; the answer's data index 3 is 0 (accepted).</summary>
        private byte[][] WriteParameter(byte cmd, byte[] d)
        {
            int idLength = cmd == 0x92 ? 3 : 2;
            if (d.Length < idLength)
            {
                return None;
            }
            int key = idLength == 3 ? d[0] << 16 | d[1] << 8 | d[2] : d[0] << 8 | d[1];
            (idLength == 3 ? canParameters : parameters)[key] = d.Skip(idLength).ToArray();
            return One(cmd, 0, 0);
        }

        /// <summary>
        /// 0xC2 test functions. SL6 set: sub-command first in the answer (0 status, 1 output, 2
        /// clear alarm, 3 simulate alarm, 7 operator name, 0x0A bus unit info, 0x1E/0x1F/0x20 networks),
        /// result at data index 3. MX and S3000 sets: no sub-command in the answer (0 mic/speaker
        /// check, 1 status, 2 output, 3 clear alarm, 4 simulate alarm).
        /// </summary>
        private byte[][] TestFunction(byte[] d)
        {
            const byte cmd = 0xC2;
            byte sub = d.Length > 0 ? d[0] : (byte)0;
            if (Family == DeviceFamily.SL6)
            {
                switch (sub)
                {
                    case 0x00:
                        return One(cmd, new[] { sub }.Concat(status).ToArray());
                    case 0x01:
                        SetOutput(d);
                        break;
                    case 0x02:
                        SetStatusBit(AlarmBit, false);
                        break;
                    case 0x03:
                        SetStatusBit(AlarmBit, true);
                        break;
                    case 0x07: // result 0 (Ok), name of the operator in use; from firmware 6.0 then 0 and its network type
                        return One(cmd, new byte[] { sub, 0 }.Concat(Encoding.UTF8.GetBytes(Operators[registeredOperator].Name))
                            .Concat(FirmwareVersion >= new Version(6, 0) ? new byte[] { 0, Operators[registeredOperator].Networks[1] } : new byte[0]).ToArray());
                    case 0x0A: // bus unit info: address, 1 = no unit there
                        return One(cmd, sub, d.Length > 1 ? d[1] : (byte)0, 1);
                    case 0x1E: // number of operators: done, count
                        return One(cmd, sub, 0, (byte)Operators.Count);
                    case 0x1F: // network info by index: 0 found, name, 0, (network id, type) pairs; else 1 not found
                        return d.Length > 1 && d[1] < Operators.Count
                            ? One(cmd, new byte[] { sub, 0 }.Concat(Encoding.UTF8.GetBytes(Operators[d[1]].Name)).Concat(new byte[] { 0 }).Concat(Operators[d[1]].Networks).ToArray())
                            : One(cmd, sub, 1);
                    case 0x20: // select network: mode, network id, operator name, 0; answers nonzero when selected
                        int selected = d.Length > 3 ? Operators.ToList().FindIndex(o => o.Name == Encoding.UTF8.GetString(d.Skip(3).TakeWhile(b => b != 0).ToArray())) : -1;
                        if (selected >= 0)
                        {
                            registeredOperator = selected;
                        }
                        return One(cmd, sub, (byte)(selected >= 0 ? 1 : 0));
                }
                return One(cmd, sub, 0);
            }
            switch (sub)
            {
                case 0:
                    return One(cmd, 1); // mic/speaker check Ok
                case 1:
                    return One(cmd, status);
                case 2:
                    SetOutput(d);
                    break;
                case 3:
                    SetStatusBit(AlarmBit, false);
                    break;
                case 4:
                    SetStatusBit(AlarmBit, true);
                    break;
            }
            return One(cmd, 0);
        }

        /// <summary>Output control data: sub-command, output number, 1 = on.</summary>
        private void SetOutput(byte[] d)
        {
            if (d.Length >= 3 && d[1] < Outputs.Length)
            {
                SetStatusBit(Outputs[d[1]], d[2] != 0);
            }
        }

        /// <summary>IPS learning: the device asks for the connection, reports each floor (numbered from 0), then done.</summary>
        private byte[][] IpsLearn()
        {
            var frames = new List<byte[]> { SlFrame.Build(0x65) };
            frames.AddRange(Enumerable.Range(0, LearnFloors).Select(f => SlFrame.Build(0x66, 0, (byte)f)));
            frames.Add(SlFrame.Build(0x67));
            return frames.ToArray();
        }

        /// <summary>
        /// FD1600 learning. Answers: action 1 (answer) with option 1 (ack); on start, then action 3
        /// (floor learnt) for each floor, counted from 0, and action 2 (command) with mode 0 (stop)
        /// once the trip is done. The app's own acknowledge (action 1) is not answered.
        /// </summary>
        private byte[][] Fd1600Learn(byte[] d)
        {
            if (d.Length < 2 || d[0] != 0x02)
            {
                return None;
            }
            var frames = new List<byte[]> { SlFrame.Build(0xD2, 0x01, 0x01) };
            if (d[1] == 0x01)
            {
                frames.AddRange(Enumerable.Range(0, LearnFloors).Select(f => SlFrame.Build(0xD2, 0x03, (byte)f)));
                frames.Add(SlFrame.Build(0xD2, 0x02, 0x00));
            }
            return frames.ToArray();
        }

        /// <summary>
        /// Bootloader frames (BLE, in bootloader mode). The answer repeats the command, then the
        /// payload: 0x00 info (type, version major, minor, build, application start and end
        /// address), 0x01 product info (product id, board profile, hardware, software, inputs 0-2,
        /// outputs 0-2, amplifier model; output 0 also carries the model), 0x07 erase, 0x08 write
        /// block (status byte), 0x06 reboot (no answer). Status 0x0C: unknown command, 0x10: CRC.
        /// </summary>
        private byte[][] AnswerBootloader(byte cmd, byte[] d, bool crcOk)
        {
            if (!crcOk)
            {
                return new[] { BootloaderFrame.Build(cmd, 0x10) };
            }
            switch (cmd)
            {
                case 0x00:
                    return new[] { BootloaderFrame.Build(cmd, blType, (byte)blVersion.Major, (byte)blVersion.Minor, (byte)Math.Max(blVersion.Build, 0),
                        0x00, 0x00, 0x50, 0x00, 0x00, 0x08, 0x00, 0x00) };
                case 0x01:
                    return new[] { BootloaderFrame.Build(cmd, ProductInfo()) };
                case 0x07:
                    image.Clear();
                    return new[] { BootloaderFrame.Build(cmd, 0x00) };
                case 0x08: // last-block flag, then the data
                    image.AddRange(d.Skip(1));
                    return new[] { BootloaderFrame.Build(cmd, 0x00) };
                case 0x06:
                    TakeImage();
                    Restart(false);
                    return None;
                default:
                    return new[] { BootloaderFrame.Build(cmd, 0x0C) };
            }
        }

        /// <summary>
        /// The bootloader starts the written image: one that carries its version as the text
        /// "FW_VERSION=major.minor" is the firmware from now on, in the answers and the advertisement.
        /// </summary>
        private void TakeImage()
        {
            var version = Regex.Match(Encoding.Latin1.GetString(image.ToArray()), @"FW_VERSION=(\d+)\.(\d+)");
            if (version.Success)
            {
                FirmwareVersion = new Version(int.Parse(version.Groups[1].Value), int.Parse(version.Groups[2].Value));
                manufacturerData = ManufacturerDataLayout.WithFirmware(manufacturerData, FirmwareVersion);
            }
        }

        private byte[] ProductInfo() => new byte[] { (byte)ProductId, 0, (byte)HardwareVersion, (byte)FirmwareVersion.Major, 0, 0, 0, blModel, 0, 0, blModel };

        /// <summary>
        /// USB: one bulk OUT transfer is command then data; the answer is one bulk IN packet that
        /// repeats the command, then the payload. Application: 0x01/0x00 enter/exit USB config
        /// mode, 0x1B hardware (product id, hardware), 0xE3 extended hardware (plus bootloader
        /// model), 0x04 software (major, minor), 0x72 bootloader (type, version), 0x98-0x9C sound
        /// files, 0x71/0x73 restart into the bootloader (no answer). Bootloader: 0x00 info (type,
        /// version), 0x01 product info, 0x02/0x07 erase, 0x03 blank check, 0x04/0x08 write block,
        /// 0x06 reboot (no answer). Anything else answers status 0x0C (unknown command).
        /// </summary>
        private byte[] AnswerUsb(byte cmd, byte[] d)
        {
            byte[] Usb(params byte[] payload) => new[] { cmd }.Concat(payload).ToArray();
            if (IsInBootloader)
            {
                switch (cmd)
                {
                    case 0x00:
                        return Usb(blType, (byte)blVersion.Major, (byte)blVersion.Minor);
                    case 0x01:
                        return Usb(ProductInfo());
                    case 0x02:
                    case 0x07:
                        image.Clear();
                        return Usb(0);
                    case 0x03:
                        return Usb(0);
                    case 0x04: // address (4 bytes, least significant first), data
                        image.AddRange(d.Skip(4));
                        return Usb(0);
                    case 0x08: // last-block flag, data
                        image.AddRange(d.Skip(1));
                        return Usb(0);
                    case 0x06:
                        TakeImage();
                        Restart(false);
                        return null;
                    default:
                        return Usb(0x0C);
                }
            }
            switch (cmd)
            {
                case 0x00:
                case 0x01:
                    return Usb(0);
                case 0x1B:
                    return Usb((byte)ProductId, (byte)HardwareVersion);
                case 0xE3:
                    return Usb((byte)ProductId, (byte)HardwareVersion, blModel);
                case 0x04:
                    return Usb(SwVersion);
                case 0x72:
                    return Usb(blType, (byte)blVersion.Major, (byte)blVersion.Minor);
                case 0x71:
                case 0x73:
                    Restart(true);
                    return null;
                case 0x06:
                    Restart(false);
                    return null;
                case 0x98: // erase voice message: position
                    if (d.Length > 0)
                    {
                        soundFiles.Remove(d[0]);
                    }
                    return Usb(0);
                case 0x99: // voice message info: position, 0, sample count (4 bytes, big-endian)
                    if (d.Length > 0)
                    {
                        soundFiles[d[0]] = new byte[0];
                    }
                    return Usb(0);
                case 0x9A: // read voice message info: number of stored messages
                    return Usb((byte)soundFiles.Count);
                case 0x9B: // voice message block: position, address (4 bytes, big-endian), data
                    if (d.Length >= 5)
                    {
                        int address = d[1] << 24 | d[2] << 16 | d[3] << 8 | d[4];
                        var file = soundFiles.TryGetValue(d[0], out var f) ? f : new byte[0];
                        var grown = new byte[Math.Max(file.Length, address + d.Length - 5)];
                        Array.Copy(file, grown, file.Length);
                        Array.Copy(d, 5, grown, address, d.Length - 5);
                        soundFiles[d[0]] = grown;
                    }
                    return Usb(0);
                case 0x9C:
                    return Usb(0);
                default:
                    return Usb(0x0C);
            }
        }
    }
}

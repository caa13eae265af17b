/*
 * Unit tests for byte-level protocols. They cover SL frames and their checksum, parsing BLE
 * manufacturer data in its layouts, and matching an advertisement to a product. They also check
 * the length and CRC of bootloader frames.
 */
using System;
using System.Linq;
using AlvoRia.ComInterfaces;
using AlvoRia.Services.BLE;
using AlvoRia.Services.ComInterfaces;
using Xunit;

namespace AlvoRia.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void SlFrame_IsValidOnlyWithItsChecksum()
        {
            // Command 0x91 is at or above 0x80, so a length byte of 0x02, counting the two data
            // bytes, follows it. Take(4) skips the trailing checksum.
            var sent = new SlProtocolMessage(0x91, 0x1B, 0x58);
            Assert.Equal(new byte[] { 0x91, 0x02, 0x1B, 0x58 }, sent.Data.Take(4));

            var received = new SlProtocolMessage();
            // Feeding the bytes into an empty message makes it parse and validate them.
            received.Add(sent.Data.ToArray());
            Assert.Equal(SlProtocolMessage.State.Valid, received.MessageState);

            var corrupted = sent.Data.ToArray();
            // Flipping the lowest bit of the last byte, the checksum, must turn Valid into
            // XSumError.
            corrupted[corrupted.Length - 1] ^= 0x01;
            var broken = new SlProtocolMessage();
            broken.Add(corrupted);
            Assert.Equal(SlProtocolMessage.State.XSumError, broken.MessageState);

            // A command below 0x80 has two data bytes and no length byte.
            var shortFrame = new SlProtocolMessage(0x04, 0x00, 0x00);
            // Four bytes means the command, the two data bytes and the checksum, with no length
            // byte.
            Assert.Equal(4, shortFrame.Data.Count);
        }

        [Fact]
        public void ManufacturerData_ReadsEachLayout()
        {
            var parser = new ManufacturerDataParser();

            // Each array takes a different layout, and the assertions pin the fields read from it.
            var v1 = parser.Parse(new byte[] { 0x13, 0x02, 0x0F, 0x12, 0x34, 0x56, 0x01 });
            Assert.Equal(19, v1.Id);
            Assert.Equal("123456", v1.Serial);
            Assert.Equal(new Version(2, 15), v1.Fw);

            var v3 = parser.Parse(new byte[] { 0xEA, 0x06, 0xFF, 0x03, 0x00, 0x18, 0x04, 0x05, 0x00, 0x00, 0x00, 0x02, 0x03 });
            Assert.Equal(24, v3.Id);
            Assert.Equal(59910, v3.VendorId);
            Assert.Equal(new Version(4, 0, 5), v3.Fw);
            Assert.Equal("", v3.Serial);
            Assert.True(v3.SupportBleBootloader);
            Assert.True(v3.IsInBootloader);

            // An array of three bytes gives null rather than a partial result.
            Assert.Null(parser.Parse(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void Advertisement_FindsItsProductByIdAndHardware_AndNoneForAnUnknownId()
        {
            var sl6 = new AlvoRia.Models.BLE.ManufacturerData { Id = 24, Serial = "240001", Fw = new Version(4, 80), Hw = new Version(2, 0) };
            // The product is looked up from the advertised Id and hardware version, with null
            // passed as the second argument.
            var deviceInfo = AlvoRia.Models.Products.DeviceInfo.FromBleAdvertisement(sl6, null, AlvoRia.Models.BLE.BleConstants.NUSBleService);
            Assert.Equal(typeof(AlvoRia.Products.SL6), deviceInfo.ProductInfo.ProductType);
            Assert.Equal("240001", deviceInfo.Serial);

            var unknown = new AlvoRia.Models.BLE.ManufacturerData { Id = 99, Serial = "990001", Fw = new Version(1, 0), Hw = new Version(1, 0) };
            // An Id with no known product gives null instead of throwing.
            Assert.Null(AlvoRia.Models.Products.DeviceInfo.FromBleAdvertisement(unknown, null, AlvoRia.Models.BLE.BleConstants.NUSBleService));
        }

        [Fact]
        public void BootloaderFrame_CarriesLengthAndCrc()
        {
            // The frame begins with two length bytes, high byte first, then the command byte.
            var frame = new BootloaderProtocolMessage(0x07).Data;
            Assert.Equal(new byte[] { 0x00, 0x05, 0x07 }, frame.Take(3));
            // Run over the whole frame, CRC-16-CCITT leaves zero.
            Assert.Equal(0, new BootloaderProtocolMessage(frame).Data.Last());
        }
    }
}

/*
 * UI tests for firmware updates on an SL6: one updates over BLE from the scan row, the other over
 * USB once plugged in. The BLE test also reads the stub cloud state in HostRunner.Servers. It
 * checks that connecting reports the unit's software minor version before and after the update.
 */
using System.Linq;
using AlvoRia.Host;
using Xunit;

namespace AlvoRia.App.Tests
{
    public partial class AppTests
    {
        [Fact]
        public void Sl6_IsUpdatedOverBleFromItsScanRow_AndAdvertisesTheNewVersion()
        {
            // Polls the cloud's record for unit 240001 until its minor version matches, then
            // asserts it.
            void WaitForCloudVersion(int minor)
            {
                app.WaitUntil(() => HostRunner.Servers.State.Devices.FirstOrDefault(device => device.SerialNumber == "240001")?.SoftwareVersionMinor == minor);
                Assert.Equal(minor, HostRunner.Servers.State.Devices.First(device => device.SerialNumber == "240001").SoftwareVersionMinor);
            }

            // The cloud holds the version that the unit has before the update.
            ConnectTo("240001", "SL6");
            // Before the update the cloud must hold minor 80. After it, the cloud must hold 12,
            // matching the SL6_4.12.bin image.
            WaitForCloudVersion(80);
            app.EnsureRoot();
            app.RunUntil("menu nav_scan", "SerialValue=\"240001\"");
            // The firmware list opened from the scan row shows the 4.12 image as its first entry,
            // which row 0 picks.
            app.RunUntil("tap FirmButton 3", "Text=\"SL6_4.12.bin\"");
            app.RunUntil("row recyclerView 0", "== dialog \"Update firmware\"");
            var screen = app.RunUntil("dialog positive", "== dialog \"Update complete\"", 60);
            Assert.Contains("== dialog \"Update complete\"", screen);

            // Closing the dialog leads back to the scan list, which scans anew.
            screen = app.RunUntil("dialog positive", "SubTitle=\"Firmware version 4.12\"  SerialValue=\"240001\"", 30);
            Assert.Contains("== RootActivity", screen);
            Assert.Contains("SubTitle=\"Firmware version 4.12\"  SerialValue=\"240001\"", screen);

            // Connecting again tells the cloud of the new version.
            ConnectTo("240001", "SL6");
            WaitForCloudVersion(12);
        }

        [Fact]
        public void UsbUnit_IsUpdatedOncePluggedIn_AndUnpluggingLeavesTheUpdateScreen()
        {
            app.EnsureRoot();
            // Plugging in over USB shows the update button without any scan or connect step.
            app.RunUntil("usb plug", "updateFirmwareBtn Button");
            app.RunUntil("tap updateFirmwareBtn", "Text=\"SL6_4.12.bin\"");
            app.RunUntil("row recyclerView 0", "== dialog \"Update firmware\"");
            var screen = app.RunUntil("dialog positive", "== dialog \"Update complete\"", 60);
            Assert.Contains("Software version: 4.12", screen);

            // Closing the completion dialog lands on FirmwareUpdateRootActivity, which unplugging
            // must leave for RootActivity.
            app.RunUntil("dialog positive", "== FirmwareUpdateRootActivity");
            screen = app.RunUntil("usb unplug", "== RootActivity", 30);
            Assert.DoesNotContain("FirmwareUpdateRootActivity", screen);
        }
    }
}

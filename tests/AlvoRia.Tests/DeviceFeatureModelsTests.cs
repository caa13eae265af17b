/*
 * Unit tests that build model and service objects directly, with no device or UI. They cover
 * parsing a firmware .slcf file from the stub server's data, decoding a DTMF queue answer, and
 * change notifications of diagnostics input and action items. They also check feature declarations
 * and the icon keys of feature tags.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlvoRia.ComInterfaces;
using AlvoRia.Extensions;
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Models.DeviceFeatures;
using AlvoRia.Models.DeviceFirmware;
using AlvoRia.Products.Data;
using AlvoRia.Services.DeviceDiagnostics;
using AlvoRia.Services.DeviceDiagnostics.Items;
using AlvoRia.Services.DeviceFeatures;
using Newtonsoft.Json;
using Xunit;

namespace AlvoRia.Tests
{
    public class DeviceFeatureModelsTests
    {
        /// <summary>
        /// Walks up from the test binary's folder until one holds AlvoRia.sln, so repository paths
        /// resolve at any build output depth. If no ancestor has it, dir ends as null and
        /// dir!.FullName throws.
        /// </summary>
        private static string RepositoryFile(string relativePath)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "AlvoRia.sln")))
                dir = dir.Parent;
            return Path.Combine(dir!.FullName, relativePath);
        }

        [Fact]
        public void SlcfFile_FromTheFirmwareServer_ReadsProductVersionAndOneImagePerBootloaderModel()
        {
            var json = File.ReadAllText(RepositoryFile("stubs/AlvoRia.Servers/Data/Firmware/SL6-p2/SL6_5.1.slcf"));

            var file = JsonConvert.DeserializeObject<DeviceFirmwareSlcfFileModel>(json);

            Assert.Equal("1.0", file.FileVersion);
            Assert.Equal(24, file.ProductId);
            Assert.Equal("5.1", file.Version);
            Assert.Equal(new[] { 1, 2 }, file.Models.Select(m => m.Model));
            // The regex accepts only whole pairs of uppercase hex digits, so each image must be
            // non-empty and have an even length.
            Assert.All(file.Models, m => Assert.Matches("^([0-9A-F]{2})+$", m.HexBinary));
        }

        [Fact]
        public void DtmfQueue_GivesOneEventPerPair_AndTheMonitorTextOfEach()
        {
            // Queue poll answer: (type, character) pairs.
            var message = new SlProtocolMessage(0xC5, 1, (byte)'5', 2, (byte)'#', 0, 0);

            // By the assertions, type 1 becomes DtmfRxCharacter, 2 becomes DtmfTxCharacter and 0
            // becomes NewLine. NewLine's text is Environment.NewLine, not its character byte.
            var body = new DtmfMonitorDataBody(message);

            Assert.Equal(new[] { DtmfMonitorData.ResponseType.DtmfRxCharacter, DtmfMonitorData.ResponseType.DtmfTxCharacter, DtmfMonitorData.ResponseType.NewLine },
                body.DtmfMonitorDataList.Select(d => d.Type));
            Assert.Equal("5", body.DtmfMonitorDataList[0].ToString());
            Assert.Equal("#", body.DtmfMonitorDataList[1].ToString());
            Assert.Equal(Environment.NewLine, body.DtmfMonitorDataList[2].ToString());
        }

        [Fact]
        public void InputItem_ReadsItsMaskFromTheStatusByte_AndTellsOnlyChanges()
        {
            // The item reads true when the status byte shares a bit with mask 0x04.
            var item = new InputItem("[ALARM_ONGOING]", "ic_alarm", 0x04, 2);
            var changes = 0;
            item.PropertyChanged += (s, e) => changes++;

            item.OnValueUpdated(new SlProtocolMessage(0xC2, 0x04));
            item.OnValueUpdated(new SlProtocolMessage(0xC2, 0x04));
            Assert.True(item.Value);
            item.OnValueUpdated(new SlProtocolMessage(0xC2, 0x00));
            Assert.False(item.Value);
            // Value goes false to true, stays true on the repeated 0x04, then goes back to false,
            // so only two events are raised.
            Assert.Equal(2, changes);
        }

        /// <summary>
        /// Counts only the parameterless PerformAction, which is the one that SetAction is expected
        /// to call.
        /// </summary>
        private class CountingProvider : IActionItemProvider
        {
            public int Count;
            public Task PerformAction(CancellationToken cancellationToken) { Count++; return Task.CompletedTask; }
            public Task PerformAction(NetworkItem networkItem, CancellationToken cancellationToken) => Task.CompletedTask;
        }

        [Fact]
        public async Task ActionItem_RunsItsProvider_AndTellsEnabledChanges()
        {
            var provider = new CountingProvider();
            // Held through the interface because OnEnabledUpdated is called that way, while
            // SetAction and Enabled need the cast to ActionItem.
            IDeviceDiagnosticsItem item = new ActionItem("BUS_TEST", "[SL6_BUS_TEST]", provider);
            var changes = 0;
            ((ActionItem)item).PropertyChanged += (s, e) => changes++;

            await ((ActionItem)item).SetAction(CancellationToken.None);
            item.OnEnabledUpdated(false);
            item.OnEnabledUpdated(false);

            Assert.Equal(1, provider.Count);
            Assert.False(((ActionItem)item).Enabled);
            // Across SetAction and two identical OnEnabledUpdated(false) calls, only one
            // PropertyChanged is raised.
            Assert.Equal(1, changes);
        }

        private class SomeViewModel { }

        [Fact]
        public void FeatureDeclaration_NamesTheViewModel_AndTagsNameTheirIcon()
        {
            // The default constructor leaves the feature visible, which shows as Enabled being
            // true, and isVisible: false gives false.
            var shown = new DeviceFeatureDeclaration<SomeViewModel>();
            var hidden = new DeviceFeatureDeclaration<SomeViewModel>(isVisible: false);

            Assert.Equal(typeof(SomeViewModel), hidden.VmType);
            Assert.True(shown.Enabled);
            Assert.False(hidden.Enabled);
            Assert.Equal("ic_sync_possible_24_dp", DeviceFeatureTagType.PendingDownload.GetDisplayKey());
            // GetDisplayKey gives an icon name for a real tag and null for None.
            Assert.Null(DeviceFeatureTagType.None.GetDisplayKey());
        }
    }
}

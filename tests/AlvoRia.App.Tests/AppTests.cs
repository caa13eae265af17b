using System;
using System.IO;
using System.Threading;
using System.Linq;
using System.Text;
using Android.App;
using AlvoRia.Host;
using AlvoRia.Services.App;
using AlvoRia.Services.DeviceConfiguration;
using ValviMex.eConnect.MobileClientApi;
using Xamarin.Essentials;
using Xamarin.Essentials.Implementation;
using ValviMex.Localization;
using ValviMex.MessengerHub;
using Xunit;

namespace AlvoRia.App.Tests
{
    /// <summary>
    /// Starts the app once, as the host runner does, with the server and device stand-ins and a
    /// new data folder.
    /// </summary>
    public class AppFixture
    {
        /// <summary>
        /// Through IClassFixture, xUnit builds this once for the test class, so HostRunner.Start
        /// runs once and all tests share one app, one sign-in state and one data folder.
        /// </summary>
        public AppFixture()
        {
            // The "N" format gives 32 hex digits without dashes, so each run gets its own folder
            // and no sign-in or cache from an earlier run carries over.
            var data = Path.Combine(Path.GetTempPath(), "alvoria-app-tests-" + Guid.NewGuid().ToString("N"));
            HostRunner.Start(new[] { "--data", data });
        }

        /// <summary>
        /// Signs in with the stand-in's demo user if the app asks, then goes back to the root
        /// screen.
        /// </summary>
        public void EnsureRoot()
        {
            // Waiting for the bare "Activity" only waits until the dump names some screen, so
            // startup has shown its first screen before the checks below.
            var screen = RunUntil("screen", "Activity");
            if (screen.Contains("== LoginActivity"))
            {
                HostRunner.Execute("type LoginEmailTxt demo@example.com");
                HostRunner.Execute("type LoginPasswordTxt demo1234");
                screen = RunUntil("tap LoginBtn", "== RootActivity");
            }
            // The loop is capped at ten steps of at most three seconds each, so a screen that
            // never leads back to the root ends in the Assert below rather than looping forever.
            for (var i = 0; i < 10 && !screen.Contains("== RootActivity"); i++)
            {
                // An open dialog is closed first, then the screens are left one by one.
                screen = RunUntil(screen.Contains("   buttons:") ? "dialog negative" : "back", "== RootActivity", 3);
            }
            Assert.Contains("== RootActivity", screen);
        }

        /// <summary>
        /// Connects to the SL6 of the device stand-in and opens the feature in row n of its menu.
        /// </summary>
        public string OpenSl6Feature(int row, string expected)
        {
            // EnsureRoot comes first, so this works whatever screen the previous test left open.
            EnsureRoot();
            // Waits until the scan lists the SL6's serial, so the Connect button tapped next
            // exists.
            RunUntil("menu nav_scan", "SerialValue=\"240001\"");
            // Connecting to the unit and reading its features gets 30 seconds instead of the
            // default 20.
            RunUntil("tap ConnectButton 3", "== DeviceFeaturesActivity \"SL6\"", 30);
            return RunUntil($"row deviceFeaturesView {row}", expected, 30);
        }

        /// <summary>
        /// Waits up to ten seconds for the condition, such as an upload reaching the server.
        /// </summary>
        public void WaitUntil(Func<bool> condition)
        {
            // Forty polls of 250 ms give the ten seconds; on timeout it returns without failing,
            // so callers assert the condition themselves afterwards.
            for (var i = 0; i < 40 && !condition(); i++)
            {
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Runs the command and waits until the screen shows the text, then returns the screen.
        /// </summary>
        public string RunUntil(string command, string expected, int seconds = 20)
        {
            // If the command's own dump already holds the text, no polling happens.
            var screen = HostRunner.Execute(command);
            // The counter counts quarter-seconds, so the default of 20 seconds allows 80 polls; a
            // dump that never shows the text is still returned, and the caller's Assert then fails
            // on it.
            for (var waited = 0; !screen.Contains(expected) && waited < seconds * 4; waited++)
            {
                Thread.Sleep(250);
                screen = HostRunner.Execute("screen");
            }
            return screen;
        }
    }

    public partial class AppTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture app;

        public AppTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void SignsOutAndIn_ThenConnectsToAUnitOverBle()
        {
            // Signed in or not, signing out of the account screen leads to the sign-in screen.
            app.EnsureRoot();
            // Waits until the account screen shows its sign-out button before tapping it.
            app.RunUntil("menu nav_account", "logoutBtn");
            var screen = app.RunUntil("tap logoutBtn", "== LoginActivity");
            // If signing out asks for confirmation, the dump shows a dialog, and its positive
            // button completes the sign-out.
            if (screen.Contains("== dialog"))
            {
                screen = app.RunUntil("dialog positive", "== LoginActivity");
            }
            Assert.Contains("LoginBtn Button \"Log in\"", screen);

            app.RunUntil("type LoginEmailTxt demo@example.com", "demo@example.com");
            app.RunUntil("type LoginPasswordTxt wrong", "LoginPasswordTxt");
            // A wrong password must produce the error dialog and keep the user on the sign-in
            // screen.
            screen = app.RunUntil("tap LoginBtn", "Invalid email or password");
            Assert.Contains("== dialog \"Invalid email or password\"", screen);

            app.RunUntil("dialog positive", "== LoginActivity");
            app.RunUntil("type LoginPasswordTxt demo1234", "LoginPasswordTxt");
            // After a correct sign-in, the wait runs until the root screen lists the SL6's serial.
            screen = app.RunUntil("tap LoginBtn", "SerialValue=\"240001\"");
            Assert.Contains("== RootActivity", screen);

            // The scan lists the stand-in's units; the SL6 row's Connect opens its features.
            screen = app.RunUntil("tap ConnectButton 3", "== DeviceFeaturesActivity \"SL6\"", 30);
            Assert.Contains("Value=\"240001\"", screen);
            Assert.Contains("PrimaryText=\"Configuration\"", screen);
        }

        [Fact]
        public void Configuration_IsReadEditedAndWrittenToTheUnit()
        {
            app.OpenSl6Feature(1, "Text=\"Alarm numbers\"");
            // The first tap on row 1 opens the Alarm numbers group; the second tap on the same row
            // opens the editor for Phone number 1.
            app.RunUntil("row deviceConfigView 1", "Text=\"Phone number 1\"");
            app.RunUntil("row deviceConfigView 1", "== dialog \"Phone number 1\"");
            app.RunUntil("dialogtype 0701234567", "0701234567");
            var screen = app.RunUntil("dialog positive", "Value=\"0701234567\"");
            Assert.Contains("Phone number 1 saved", screen);

            // The simulator's record for the unit is read directly, to check what was actually
            // written over the connection.
            var sl6 = DeviceSimulator.DeviceSimulator.Devices.First(device => device.Serial == "240001");
            // Parameter 7101 is decoded as Latin-1 text, and only its start is checked, so any
            // bytes stored after the digits are not compared.
            Assert.StartsWith("0701234567", Encoding.Latin1.GetString(sl6.Parameters[7101]));

            // A number past the signed 32-bit range is written in all four bytes.
            app.RunUntil("row deviceConfigView 2", "== dialog \"Phone number 1 call type\"");
            app.RunUntil("pick 3", "Value=\"CPC\"");
            app.RunUntil("row deviceConfigView 3", "== dialog \"Phone number 1 CPC\"");
            app.RunUntil("dialogtype 3000000000", "3000000000");
            app.RunUntil("dialog positive", "Phone number 1 CPC saved");
            // 3000000000 is 0xB2D05E00, above int.MaxValue of 2147483647, and it is stored most
            // significant byte first.
            Assert.Equal(new byte[] { 0xB2, 0xD0, 0x5E, 0x00 }, sl6.Parameters[7121]);
        }

        [Fact]
        public void Configuration_RefusesValuesOutsideTheParametersLimits()
        {
            app.OpenSl6Feature(1, "Text=\"Inputs\"");
            app.RunUntil("row deviceConfigView 2", "Text=\"Input 1 filter delay\"");
            app.RunUntil("row deviceConfigView 5", "== dialog \"Input 1 filter delay\"");
            app.RunUntil("dialogtype 31", "31");
            // 31 is one past the upper limit, so the wait runs until the message naming the range
            // 0 - 30 appears.
            var screen = app.RunUntil("dialog positive", "0 - 30.\"");
            // The stored value is still 0, so the refused input was not written.
            Assert.Contains("Text=\"Input 1 filter delay\"  BookmarkIcon=<ic_check_box_outline_blank>  Value=\"0\"", screen);

            app.RunUntil("back", "Text=\"Alarm numbers\"");
            app.RunUntil("row deviceConfigView 1", "Text=\"Phone number 2\"");
            app.RunUntil("row deviceConfigView 4", "== dialog \"Phone number 2\"");
            app.RunUntil("dialogtype 12ab", "12ab");
            screen = app.RunUntil("dialog positive", "ErrorInfo=");
            // Letters in a phone number raise an error, and the rejected text must not appear as
            // the row's value.
            Assert.DoesNotContain("Value=\"12ab\"", screen);
        }

        [Fact]
        public void ChangeLog_IsKeptWhileOfflineAndClearedOnceUploaded()
        {
            app.EnsureRoot();
            // Services come from the running app's own container, so the test sees the same cache
            // that the app uploads from.
            var container = ((IApp)AndroidHost.Application).IocManager;
            // The cast to the concrete cache type gives access to Count.
            var changeLog = (ChangeLogFileSystemCache)container.Resolve<IChangeLogFileSystemCache>();
            var patch = new PatchDeviceInformationRequest(34, "004567", "");
            patch.Unit.Note = "Machine room";

            // With no network, the queued change can't be uploaded and has to stay in the cache.
            ConnectivityImplementation.Setting = NetworkAccess.None;
            changeLog.Push(patch);
            changeLog.Commit();
            // The one-second pause gives the commit time to try an upload, so a count of 1
            // afterwards shows the entry was kept.
            Thread.Sleep(1000);
            Assert.Equal(1, changeLog.Count);

            ConnectivityImplementation.Setting = NetworkAccess.Internet;
            // Restoring the network must let the queue drain within the ten seconds that WaitUntil
            // allows.
            app.WaitUntil(() => changeLog.Count == 0);
            Assert.Equal(0, changeLog.Count);
            Assert.Equal("Machine room", HostRunner.Servers.State.Devices.First(device => device.SerialNumber == "004567").Note);
        }

        [Fact]
        public void UnitInfo_IsUploadedAlsoWhenLocationIsTurnedOff()
        {
            app.OpenSl6Feature(0, "saveBtn");
            // The previous location setting is kept and restored in finally, so later tests
            // sharing the host don't run with location off even if an assertion here fails.
            var location = GeolocationImplementation.Setting;
            GeolocationImplementation.Setting = "off";
            try
            {
                app.RunUntil("type descriptionTxt Lift two", "Lift two");
                app.RunUntil("tap companyBtn", "== dialog \"Company\"");
                app.RunUntil("pick 1", "saveBtn");
                var screen = app.RunUntil("tap saveBtn", "Key=\"Description\"  Value=\"Lift two\"");
                Assert.Contains("== DeviceFeaturesActivity", screen);
            }
            finally
            {
                GeolocationImplementation.Setting = location;
            }
            // FirstOrDefault and ?. are used because the unit may not exist on the server yet, and
            // First would throw inside the poll.
            app.WaitUntil(() => HostRunner.Servers.State.Devices.FirstOrDefault(device => device.SerialNumber == "240001")?.Note == "Lift two");
            Assert.Equal("Lift two", HostRunner.Servers.State.Devices.First(device => device.SerialNumber == "240001").Note);
        }

        [Fact]
        public void Backup_IsSavedListedAndWrittenBackToTheUnit()
        {
            app.OpenSl6Feature(7, "== ConfigStorageActivity");
            app.RunUntil("menu saveConfig", "== dialog");
            app.RunUntil("dialogtype Lobby", "Lobby");
            // Saving the backup gets 30 seconds, and the wait runs until it shows in the list
            // under its name.
            var screen = app.RunUntil("dialog positive", "Key=\"Lobby\"", 30);
            Assert.Contains("Configuration saved", screen);

            app.RunUntil("row configStorageView 0", "== dialog \"Lobby\"");
            // Picking the first action in the backup's dialog writes the stored configuration back
            // to the unit.
            screen = app.RunUntil("pick 0", "Write to the unit: Lobby", 30);
            Assert.Contains("Write to the unit: Lobby", screen);
        }

        [Fact]
        public void Diagnostics_ShowTheUnitsStatus()
        {
            var screen = app.OpenSl6Feature(3, "Text=\"Mains status\"");
            Assert.Contains("Text=\"Battery status\"", screen);

            // The S3000's emergency bell, once on, reads back as on when diagnostics open again.
            ConnectTo("300001", "S3000");
            app.RunUntil("row deviceFeaturesView 3", "Text=\"Emergency bell\"");
            // The switch's dump changes to [x] once the unit has accepted the change.
            app.RunUntil("tap SwitchMaterial 4", "Text=\"Emergency bell\"  SwitchMaterial=[x]");
            app.RunUntil("back", "== DeviceFeaturesActivity");
            // Opening diagnostics again reads the state back, so [x] here comes from the unit
            // rather than from the earlier screen.
            screen = app.RunUntil("row deviceFeaturesView 3", "Text=\"Emergency bell\"  SwitchMaterial=[x]");
            Assert.Contains("Text=\"Emergency bell\"  SwitchMaterial=[x]", screen);
        }

        [Fact]
        public void TestAlarm_IsSentToTheUnit()
        {
            app.OpenSl6Feature(2, "ProductName=\"Test alarm\"");
            // Row 1 of the list sends the alarm, and the monitor text shows it once the unit has
            // answered.
            var screen = app.RunUntil("row recyclerView 1", "dtmfMonitorText TextView \"Test alarm");
            Assert.Contains("dtmfMonitorText TextView \"Test alarm", screen);
        }

        [Fact]
        public void DemoUnit_OpensItsFeaturesWithoutHardware()
        {
            app.EnsureRoot();
            app.RunUntil("menu nav_select_demo_option", "Text=\"FD1600\"");
            // The FD1600 demo has the product's own unit info and loads the demo's sound index.
            var screen = app.RunUntil("row demoRecyclerView 13", "== DeviceFeaturesActivity \"FD1600\"");
            Assert.Contains("Value=\"DEMO\"", screen);
            Assert.Contains("Key=\"Main mode\"", screen);
        }

        [Fact]
        public void UnitDocuments_AreListedAndOpened()
        {
            app.EnsureRoot();
            app.RunUntil("menu nav_scan", "SerialValue=\"240001\"");
            // The DocsButton lists the unit's documents without connecting to it.
            var screen = app.RunUntil("tap DocsButton 3", "SL6 user manual");
            // Opening a document hands it to another app, which the dump shows together with the
            // intent's PDF type.
            screen = app.RunUntil("pick 0", "== other app:");
            Assert.Contains("typ=application/pdf", screen);
        }

        [Fact]
        public void Firmware_IsListedFromTheFirmwareServer()
        {
            var screen = app.OpenSl6Feature(5, "Text=\"SL6_4.12.bin\"");
            Assert.Contains("== DeviceFirmwareActivity", screen);
        }

        [Fact]
        public void SoundFile_IsRecordedAndListed()
        {
            app.OpenSl6Feature(4, "recordBtn");
            // The wait runs until the timer reads 0:01, so at least a second is recorded before
            // the second tap stops it.
            app.RunUntil("tap recordBtn", "recordingTimeText TextView \"0:01\"");
            var screen = app.RunUntil("tap recordBtn", "SoundFileNameTitle=");
            Assert.Contains("SoundFileListPlayButton=\"Play\"", screen);
        }

        [Fact]
        public void Container_ResolvesTheLocalizerTheHubAndLoggersThatReachTheLog()
        {
            var container = ((IApp)AndroidHost.Application).IocManager;

            // The key CANCEL must resolve to the English text.
            Assert.Equal("Cancel", container.Resolve<ILocalizer>()["CANCEL"]);
            // Two resolves return the same object, so the hub is one shared instance rather than a
            // new one per resolve.
            Assert.Same(container.Resolve<IMessengerHub>(), container.Resolve<IMessengerHub>());

            // The navigation helper gets its logger injected; its traces of the start reach the
            // native log.
            Assert.Contains(AndroidHost.Logcat, line => line.Contains("Working NavigationViewContextChanged"));
        }
    }
}

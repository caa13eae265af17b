/*
 * UI tests that drive the app with text commands against simulated FD1600 and FDT5 units. Each
 * test first connects from the scan list through ConnectTo. It then walks feature and config rows
 * by index, and each app.RunUntil waits for a given text before the next command runs. Assertions
 * read the screen text that RunUntil returns. The last test also reads a stored parameter straight
 * from the device simulator's shared list.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace AlvoRia.App.Tests
{
    public partial class AppTests
    {
        [Fact]
        public void Fd1600_ConnectsRunsItsLearningTripAndReadsItsConfiguration()
        {
            ConnectTo("160001", "FD1600");
            app.RunUntil("row deviceFeaturesView 3", "btn_start");
            // The learning trip is started from feature row 3, and the finished screen must show
            // floor 4 as the current floor.
            var screen = app.RunUntil("tap btn_start", "The learning trip is complete.");
            Assert.Contains("dplView_currentFloorNumber TextView \"4\"", screen);

            // "back" returns to the features list, which must be on screen before feature row 1
            // can be opened.
            app.RunUntil("back", "== DeviceFeaturesActivity");
            app.RunUntil("row deviceFeaturesView 1", "Text=\"Unit\"", 30);
            screen = app.RunUntil("row deviceConfigView 0", "Text=\"Main mode\"");
            Assert.Contains("Value=\"CAN encoder\"", screen);
            Assert.Contains("Value=\"C0-5E-10-16-00-01\"", screen);
        }

        [Fact]
        public void Fdt5_ConnectsAndReadsItsConfiguration()
        {
            // ConnectTo returns the features screen, so values shown there can be asserted without
            // another step.
            var screen = ConnectTo("450001", "FDT5");
            Assert.Contains("Key=\"Sound index version\"  Value=\"1.0\"", screen);

            app.RunUntil("row deviceFeaturesView 1", "Text=\"Unit\"", 30);
            screen = app.RunUntil("row deviceConfigView 0", "Text=\"CAN node ID\"");
            Assert.Contains("Value=\"5\"", screen);
        }

        [Fact]
        public void SoundIndex_IsPickedTwoFoldersDownAndReadBackAfterReconnecting()
        {
            ConnectTo("160001", "FD1600");
            app.RunUntil("row deviceFeaturesView 1", "Text=\"Floors\"", 30);
            app.RunUntil("row deviceConfigView 4", "Text=\"Floor 2\"");
            app.RunUntil("row deviceConfigView 1", "Text=\"Floor sound 2\"");
            // The picker goes two folders down, into "Floor announcements" and then "English",
            // before row 2 saves the sound "Floor 2".
            app.RunUntil("row deviceConfigView 1", "Text=\"Floor announcements\"");
            app.RunUntil("row recyclerView 1", "Text=\"English\"");
            app.RunUntil("row recyclerView 0", "Text=\"Floor 2\"");
            app.RunUntil("row recyclerView 2", "Floor sound 2 saved");

            // Reconnecting reads the value back from the unit, so the final assertion shows the
            // pick was stored on the unit and not only in the app.
            ConnectTo("160001", "FD1600");
            app.RunUntil("row deviceFeaturesView 1", "Text=\"Floors\"", 30);
            app.RunUntil("row deviceConfigView 4", "Text=\"Floor 2\"");
            var screen = app.RunUntil("row deviceConfigView 1", "Text=\"Floor sound 2\"");
            Assert.Contains("Value=\"Floor 2\"", screen);
        }

        [Fact]
        public void Fd1600FloorName_WithoutASoundFile_IsSavedAndNumbersTheFloorsAbove()
        {
            ConnectTo("160001", "FD1600");
            app.RunUntil("row deviceFeaturesView 1", "Text=\"Floors\"", 30);
            app.RunUntil("row deviceConfigView 4", "Text=\"Floor 1\"");
            app.RunUntil("row deviceConfigView 0", "Text=\"Floor name 1\"");
            // The first tap on row 0 opens the floor page, and a second tap on its row 0 opens the
            // edit dialog for the name.
            app.RunUntil("row deviceConfigView 0", "== dialog \"Floor name 1\"");
            app.RunUntil("dialogtype 17", "17");
            var screen = app.RunUntil("dialog positive", "Floor name 1 saved");
            Assert.Contains("Text=\"Floor name 1\"  BookmarkIcon=<ic_check_box_outline_blank>  Value=\"17\"", screen);

            // The simulated unit's parameter bytes are read directly, bypassing the app, to check
            // what the save wrote.
            var fd1600 = DeviceSimulator.DeviceSimulator.Devices.First(device => device.Serial == "160001");
            Assert.StartsWith("20", Encoding.Latin1.GetString(fd1600.Parameters[204]));
        }

        /// <summary>
        /// Connects from the scan list to the unit with the serial number and waits for its
        /// features.
        /// </summary>
        private string ConnectTo(string serial, string title)
        {
            // EnsureRoot makes the scan menu reachable from whatever screen the previous step left
            // open.
            app.EnsureRoot();
            var screen = app.RunUntil("menu nav_scan", $"SerialValue=\"{serial}\"");
            // Only unit rows carry a ConnectButton, and the serial sits on the same line, so the
            // serial's position among these lines is the button index that the tap needs.
            var rows = screen.Split('\n').Where(line => line.Contains("ConnectButton=")).ToList();
            var n = rows.FindIndex(line => line.Contains($"SerialValue=\"{serial}\""));
            return app.RunUntil($"tap ConnectButton {n}", $"== DeviceFeaturesActivity \"{title}\"", 60);
        }
    }
}

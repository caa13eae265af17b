/*
 * Drives the running app through the shared `app` harness with text commands. Each RunUntil names
 * a command and the text to wait for, and the screen it returns is then asserted on. The demo test
 * walks menus and list rows to the SL6 demo. The push test posts messages and reads the
 * notification line.
 */
using Xunit;

namespace AlvoRia.App.Tests
{
    public partial class AppTests
    {
        [Fact]
        public void DemoSl6_ShowsItsDemoValuesWithoutAFailureDialog()
        {
            app.EnsureRoot();
            app.RunUntil("menu nav_select_demo_option", "Text=\"SL6\"");
            app.RunUntil("row demoRecyclerView 10", "== DeviceFeaturesActivity \"SL6\"");
            app.RunUntil("row deviceFeaturesView 1", "Text=\"Remote service\"");
            var screen = app.RunUntil("row deviceConfigView 4", "Value=\"PSTN first\"");
            Assert.Contains("Value=\"PSTN first\"", screen);
            // The same screen that shows the demo values must have no dialog line.
            Assert.DoesNotContain("== dialog", screen);

            // Back on the scan tab, where the other tests connect to units.
            app.EnsureRoot();
            app.RunUntil("menu nav_scan", "SerialValue=\"240001\"");
        }

        [Fact]
        public void PushMessage_PostsANotificationFromItsNotificationOrDataKeys()
        {
            // The notification form splits title and body at '|'. The data form gives title= and
            // body= keys. Both come out as notification 1, so the second push replaces the first.
            var screen = app.RunUntil("push notification Service visit|Test alarm due", "== notification 1 \"Service visit\"   Test alarm due");
            Assert.Contains("== notification 1 \"Service visit\"   Test alarm due", screen);
            screen = app.RunUntil("push data title=New firmware|body=SL6 4.13 is out", "== notification 1 \"New firmware\"   SL6 4.13 is out");
            Assert.Contains("== notification 1 \"New firmware\"   SL6 4.13 is out", screen);

            // Without a body nothing is posted: the last notification stays.
            screen = app.RunUntil("push notification No body", "== notification");
            Assert.Contains("== notification 1 \"New firmware\"", screen);
            Assert.DoesNotContain("No body", screen);
        }
    }
}

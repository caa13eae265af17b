/*
 * UI test on the SL6 Remote service page: picking entry 2 of the PSTN/GSM fallback options must
 * show the option's text on the row.
 */
using Xunit;

namespace AlvoRia.App.Tests
{
    public partial class AppTests
    {
        [Fact]
        public void OptionsRow_ShowsTheWordOfThePickedOption()
        {
            app.OpenSl6Feature(1, "Text=\"Remote service\"");
            app.RunUntil("row deviceConfigView 4", "Text=\"PSTN/GSM fallback\"");
            // The options list shows each entry as "[index] [ ] text", and "pick 2" selects by
            // that index.
            app.RunUntil("row deviceConfigView 0", "[2] [ ] GSM first");
            var screen = app.RunUntil("pick 2", "Value=\"GSM first\"");
            Assert.Contains("Text=\"PSTN/GSM fallback\"  BookmarkIcon=<ic_check_box_outline_blank>  Value=\"GSM first\"", screen);
        }
    }
}

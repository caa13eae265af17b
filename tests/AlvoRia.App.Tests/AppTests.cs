using System;
using System.IO;
using System.Threading;
using System.Linq;
using Android.App;
using AlvoRia.Host;
using AlvoRia.Services.App;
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
        public AppFixture()
        {
            var data = Path.Combine(Path.GetTempPath(), "alvoria-app-tests-" + Guid.NewGuid().ToString("N"));
            HostRunner.Start(new[] { "--data", data });
        }

        /// <summary>
        /// Runs the command and waits until the screen shows the text, then returns the screen.
        /// </summary>
        public string RunUntil(string command, string expected, int seconds = 20)
        {
            var screen = HostRunner.Execute(command);
            for (var waited = 0; !screen.Contains(expected) && waited < seconds * 4; waited++)
            {
                Thread.Sleep(250);
                screen = HostRunner.Execute("screen");
            }
            return screen;
        }
    }

    public class AppTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture app;

        public AppTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void SignsIn_ThenConnectsToAUnitOverBle()
        {
            var screen = app.RunUntil("screen", "== LoginActivity");
            Assert.Contains("LoginBtn Button \"Log in\"", screen);

            app.RunUntil("type LoginEmailTxt demo@example.com", "demo@example.com");
            app.RunUntil("type LoginPasswordTxt wrong", "LoginPasswordTxt");
            screen = app.RunUntil("tap LoginBtn", "Invalid email or password");
            Assert.Contains("== dialog \"Invalid email or password\"", screen);

            app.RunUntil("dialog positive", "== LoginActivity");
            app.RunUntil("type LoginPasswordTxt demo1234", "LoginPasswordTxt");
            screen = app.RunUntil("tap LoginBtn", "SerialValue=\"240001\"");
            Assert.Contains("== RootActivity", screen);

            // The scan lists the stand-in's units; the SL6 row's Connect opens its features.
            screen = app.RunUntil("tap ConnectButton 3", "== DeviceFeaturesActivity \"SL6\"", 30);
            Assert.Contains("Value=\"240001\"", screen);
            Assert.Contains("PrimaryText=\"Configuration\"", screen);
        }

        [Fact]
        public void Container_ResolvesTheLocalizerTheHubAndLoggersThatReachTheLog()
        {
            var container = ((IApp)AndroidHost.Application).IocManager;

            Assert.Equal("Cancel", container.Resolve<ILocalizer>()["CANCEL"]);
            Assert.Same(container.Resolve<IMessengerHub>(), container.Resolve<IMessengerHub>());

            // The navigation helper gets its logger injected; its traces of the start reach the
            // native log.
            Assert.Contains(AndroidHost.Logcat, line => line.Contains("Working NavigationViewContextChanged"));
        }
    }
}

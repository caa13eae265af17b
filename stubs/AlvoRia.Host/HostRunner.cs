// Stand-in for the Android system's part: the launcher that starts the app (its Application class
// and its [Activity(MainLauncher = true)] activity), the screen and the user's finger and keyboard.
// It runs the app 010_AlvoRiaDroid on the Android stand-in's AndroidHost, with the server stand-in
// (in-process, on the port of the app's AppData.json) and the device stand-in's USB devices behind it,
// prints the screen and takes commands from standard input, one per line (see Help).
// Usage: AlvoRia.Host [--no-servers] [--data DIR] [--logcat]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using AlvoRia.Servers;
using Android.App;
using Android.Hardware.Usb;
using Android.Widget;
using Xamarin.Essentials.Implementation;

namespace AlvoRia.Host
{
    public static class HostRunner
    {
        public const string AppAssemblyName = "AlvoRia.Droid";

        public const string Help =
            "commands: tap <view-id> [n] | longtap <view-id> [n] | type <view-id> <text> | ime <view-id> | row <list-id> <n> | "
            + "menu <item-id>|home|up | dialog <button text|positive|negative|neutral> | pick <n> | dialogtype <text> | "
            + "push notification <title>|<body> | push data <key>=<value>|<key>=<value> | "
            + "back | screen | wait <ms> | help | quit"
            + " | usb plug|unplug"
            + " | launch"
            + " | pull <view-id>";

        private static readonly List<string> Events = new List<string>();
        private static int crashesSeen;
        private static bool hooksSet;

        public static ServerHost Servers { get; private set; }

        public static Type ApplicationType { get; private set; }

        public static TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(10);

        public static int Main(string[] args)
        {
            try
            {
                Start(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("AlvoRia.Host: " + (e is TargetInvocationException { InnerException: { } inner } ? inner : e).Message);
                Servers?.Stop();
                return 1;
            }

            Console.Write(Execute("screen"));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var output = Execute(line);
                if (output == null)
                {
                    break;
                }

                Console.Write(output);
            }

            Servers?.Stop();
            Console.Out.Flush();
            Environment.Exit(0); // the app's own worker threads may still run
            return 0;
        }

        /// <summary>Starts the servers (unless --no-servers, or the port is taken), sets the stand-ins'
        /// hooks, the UI thread, the app's Application class and its launcher activity. Returns the
        /// started ServerHost or null; throws when the app has no Application class. A test may name
        /// the Application class; by default it is found in AlvoRia.Droid.</summary>
        public static ServerHost Start(string[] args, Type applicationType = null)
        {
            args ??= Array.Empty<string>();
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--no-servers":
                        break;
                    case "--data" when i + 1 < args.Length:
                        AndroidHost.DataDirectory = Path.GetFullPath(args[++i]);
                        break;
                    case "--logcat":
                        AndroidHost.LogWriter = Console.Error;
                        break;
                    default:
                        throw new ArgumentException("Usage: AlvoRia.Host [--no-servers] [--data DIR] [--logcat]");
                }
            }

            var port = AppSettingsPort();
            if (!args.Contains("--no-servers") && Servers == null)
            {
                if (IsListening(port))
                {
                    Console.WriteLine("Servers: something already listens on port " + port + "; using it");
                }
                else
                {
                    Servers = new ServerHost();
                    Servers.Start(port);
                    Console.WriteLine("Servers listening on " + Servers.BaseUrl);
                }
            }

            var app = Assembly.Load(AppAssemblyName);
            MainThreadImplementation.Dispatcher = AndroidHost.Post;
            MainThreadImplementation.IsMainThreadCheck = () => AndroidHost.IsUiThread;
            AppInfoImplementation.AppAssembly = app;
            SecureStorageImplementation.DataFolder = AndroidHost.DataDirectory;
            if (!hooksSet)
            {
                hooksSet = true;
                UsbManager.DeviceSource = new SimulatedUsbDevices();
                BrowserImplementation.Opening += (uri, mode) => Note("== browser opened: " + uri);
            }

            AndroidHost.StartUiThread();

            ApplicationType = applicationType ?? ApplicationType ?? FindApplicationType(app)
                ?? throw new InvalidOperationException("no Application class in " + AppAssemblyName + " yet (a class deriving from Android.App.Application with [Application])");
            AndroidHost.StartApplication(ApplicationType);
            if (AndroidHost.CurrentActivity == null)
            {
                AndroidHost.LaunchMainActivity();
            }

            AndroidHost.WaitForIdle(timeout: IdleTimeout);
            return Servers;
        }

        /// <summary>Runs one command line on the host, waits for idle and returns what is printed:
        /// an error line if the command failed, then the screen. Null for quit.</summary>
        public static string Execute(string commandLine)
        {
            var parts = (commandLine ?? string.Empty).Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var command = parts.Length > 0 ? parts[0].ToLowerInvariant() : string.Empty;
            string Arg(int i) => parts.Length > i ? parts[i] : throw new ArgumentException(command + ": missing argument. " + Help);
            int Number(int i) => parts.Length > i ? int.Parse(parts[i]) : 0;
            var text = new StringBuilder();
            try
            {
                switch (command)
                {
                    case "":
                        return string.Empty;
                    case "screen":
                        break;
                    case "quit":
                    case "exit":
                        return null;
                    case "help":
                        return Help + Environment.NewLine;
                    case "tap":
                        AndroidHost.Tap(Arg(1), Number(2));
                        break;
                    case "longtap":
                        AndroidHost.LongTap(AndroidHost.FindView(Arg(1), Number(2)));
                        break;
                    case "type":
                        AndroidHost.TypeText(Arg(1), parts.Length > 2 ? parts[2] : string.Empty);
                        break;
                    case "ime":
                        AndroidHost.PressImeAction(Arg(1));
                        break;
                    case "pull":
                        // Pull to refresh.
                        AndroidHost.Invoke(() => ((AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout)AndroidHost.FindView(Arg(1))).Pull());
                        break;
                    case "row":
                        AndroidHost.TapRow(Arg(1), int.Parse(Arg(2)));
                        break;
                    case "menu":
                        AndroidHost.SelectMenuItem(Arg(1));
                        break;
                    case "dialog":
                        OpenDialog().Press(commandLine.Trim().Substring(command.Length).Trim());
                        break;
                    case "pick":
                        OpenDialog().PickItem(int.Parse(Arg(1)));
                        break;
                    case "dialogtype":
                        var dialog = OpenDialog();
                        var field = AndroidHost.Invoke(() => dialog.ContentView == null ? null : AndroidHost.Walk(dialog.ContentView).OfType<EditText>().FirstOrDefault())
                            ?? throw new InvalidOperationException("The dialog has no text field.");
                        AndroidHost.TypeText(field, commandLine.Trim().Substring(command.Length).Trim());
                        break;
                    case "push":
                        // A Firebase message, as the app's messaging service gets it: a notification, or data keys.
                        var fields = Arg(2).Split('|');
                        if (Arg(1) == "notification")
                        {
                            AndroidHost.DeliverPushMessage(fields[0], fields.Length > 1 ? fields[1] : null).GetAwaiter().GetResult();
                        }
                        else if (Arg(1) == "data")
                        {
                            AndroidHost.DeliverPushMessage(null, null, fields.Select(f => f.Split('=', 2)).ToDictionary(f => f[0], f => f.Length > 1 ? f[1] : string.Empty)).GetAwaiter().GetResult();
                        }
                        else
                        {
                            throw new ArgumentException("push: notification or data. " + Help);
                        }

                        break;
                    case "back":
                        AndroidHost.PressBack();
                        break;
                    case "usb" when parts.Length > 1 && (parts[1] == "plug" || parts[1] == "unplug"):
                        // The cable of the device stand-in's USB unit.
                        ((SimulatedUsbDevices)UsbManager.DeviceSource).Plug(parts[1] == "plug");
                        break;
                    case "launch":
                        // The app's icon on the home screen.
                        AndroidHost.ReturnToApp();
                        break;
                    case "wait":
                        Thread.Sleep(int.Parse(Arg(1)));
                        break;
                    default:
                        return "unknown command '" + command + "'. " + Help + Environment.NewLine;
                }
            }
            catch (Exception e)
            {
                text.Append("! ").AppendLine((e is TargetInvocationException { InnerException: { } inner } ? inner : e).Message);
            }

            if (!AndroidHost.WaitForIdle(timeout: IdleTimeout))
            {
                text.AppendLine("(the app is still busy)");
            }

            var crashes = AndroidHost.Crashes;
            foreach (var crash in crashes.Skip(crashesSeen))
            {
                Note("== crash: " + crash.GetType().Name + ": " + crash.Message);
            }

            crashesSeen = crashes.Count;
            lock (Events)
            {
                Events.ForEach(e => text.AppendLine(e));
                Events.Clear();
            }

            return text.Append(AndroidHost.DescribeScreen()).ToString();
        }

        /// <summary>The non-abstract class in the app deriving from Android.App.Application with
        /// [Application]; found at run time, since the app may not have it yet.</summary>
        public static Type FindApplicationType(Assembly app)
        {
            Type[] types;
            try
            {
                types = app.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            return types.FirstOrDefault(t => !t.IsAbstract && typeof(Application).IsAssignableFrom(t)
                && t.GetCustomAttribute<ApplicationAttribute>() != null);
        }

        private static ShownDialog OpenDialog() => AndroidHost.Dialog ?? throw new InvalidOperationException("No dialog is open.");

        private static void Note(string line)
        {
            lock (Events)
            {
                Events.Add(line);
            }
        }

        /// <summary>The port of the eConnect URL in the app's settings (AppData.json beside the app,
        /// or ALVORIA_APPDATA, as the app reads it); 5080 without one.</summary>
        private static int AppSettingsPort()
        {
            try
            {
                var path = Environment.GetEnvironmentVariable("ALVORIA_APPDATA") ?? Path.Combine(AppContext.BaseDirectory, "AppData.json");
                using var json = JsonDocument.Parse(File.ReadAllText(path));
                return new Uri(json.RootElement.GetProperty("EconnectUrlProd").GetString()).Port;
            }
            catch (Exception)
            {
                return 5080;
            }
        }

        private static bool IsListening(int port)
        {
            try
            {
                using var client = new TcpClient();
                return client.ConnectAsync("127.0.0.1", port).Wait(500) && client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

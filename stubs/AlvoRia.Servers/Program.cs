// Stand-in for the maker's four servers (eConnect mobile API, website documents API, device
// firmware API, force-update API), which can't be had here: the console program that runs them on
// 127.0.0.1 until Ctrl+C or SIGTERM.
// Usage: AlvoRia.Servers [--port N (default 5080, 0 = a free one)] [--data DIR] [--state DIR]
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace AlvoRia.Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            string dataFolder = null, stateFolder = null;
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(Next(), CultureInfo.InvariantCulture);
                        break;
                    case "--data":
                        dataFolder = Next();
                        break;
                    case "--state":
                        stateFolder = Next();
                        break;
                    default:
                        Console.Error.WriteLine("Usage: AlvoRia.Servers [--port N (0 = a free one)] [--data DIR] [--state DIR]");
                        return 2;
                }
            }

            using (var host = new ServerHost(dataFolder, stateFolder) { Log = Console.Out })
            {
                var stopped = new ManualResetEventSlim();
                Action<PosixSignalContext> stop = context =>
                {
                    context.Cancel = true;
                    stopped.Set();
                };
                using var onInterrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, stop);
                using var onTerminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, stop);

                Console.WriteLine("Listening on " + host.Start(port));
                Console.WriteLine("  eConnect mobile API:   " + host.EConnectUrl);
                Console.WriteLine("  registration page:     " + host.RegistrationUrlFormat);
                Console.WriteLine("  website documents API: " + host.DocumentsUrlFormat);
                Console.WriteLine("  device firmware API:   " + host.DeviceFirmwareUrl);
                Console.WriteLine("  force-update API:      " + host.ForceUpdateUrl);
                Console.WriteLine(stateFolder == null ? "State kept in memory only." : "State saved in " + stateFolder);
                stopped.Wait();
            }
            return 0;
        }
    }
}

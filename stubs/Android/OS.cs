// Stand-in for Android's Android.OS and Android.Util namespaces (Mono.Android), which can't run
// here: the main Looper is a plain message queue that one .NET thread runs (see AndroidHost), Build
// reports the SDK level AndroidHost says, and Log writes to AndroidHost's log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Runtime;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34,
    }

    public sealed class Build
    {
        /// <summary>
        /// Android reports the device's own manufacturer, model, brand and device names, while this
        /// stub returns fixed strings.
        /// </summary>
        public static string Manufacturer => "AndroidHost";
        public static string Model => "Stand-in";
        public static string Brand => "AndroidHost";
        public static string Device => "standin";

        public sealed class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidHost.SdkInt;
            /// <summary>
            /// Unlike Android, every SDK level from 33 up reports "13", and lower levels report the
            /// SDK number itself. For example, SDK 29 gives "29", where Android 10 reports "10".
            /// </summary>
            public static string Release => AndroidHost.SdkInt >= 33 ? "13" : AndroidHost.SdkInt.ToString();
        }
    }

    public sealed class Environment
    {
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryDownloads = "Download";
        public const string DirectoryMusic = "Music";
        public const string DirectoryPictures = "Pictures";
    }

    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            PutAll(other);
        }

        public bool IsEmpty => values.Count == 0;
        public int Size() => values.Count;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        /// <summary>
        /// The returned list is a copy, so removing from it leaves the bundle unchanged, unlike
        /// Android's keySet, which is a view of the bundle's keys.
        /// </summary>
        public ICollection<string> KeySet() => values.Keys.ToList();
        public void Remove(string key) => values.Remove(key);
        public void Clear() => values.Clear();

        public void PutAll(Bundle other)
        {
            if (other != null)
            {
                foreach (var pair in other.values)
                {
                    values[pair.Key] = pair.Value;
                }
            }
        }

        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutLong(string key, long value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutDouble(string key, double value) => values[key] = value;
        public void PutFloat(string key, float value) => values[key] = value;
        public void PutStringArray(string key, string[] value) => values[key] = value;
        public void PutBundle(string key, Bundle value) => values[key] = value;

        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue) ?? defaultValue;
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public long GetLong(string key) => Get(key, 0L);
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public double GetDouble(string key) => Get(key, 0d);
        public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
        public float GetFloat(string key) => Get(key, 0f);
        public float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public string[] GetStringArray(string key) => Get<string[]>(key, null);
        public Bundle GetBundle(string key) => Get<Bundle>(key, null);

        /// <summary>The raw value stored under a key (for the host's printouts).</summary>
        internal object Raw(string key) => values.TryGetValue(key, out var value) ? value : null;

        private T Get<T>(string key, T defaultValue)
        {
            // As on Android, a value of another type reads as the default.
            return key != null && values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
        }

        public override string ToString()
        {
            return "Bundle[{" + string.Join(", ", values.Select(p => p.Key + "=" + p.Value)) + "}]";
        }
    }

    /// <summary>
    /// The main looper: a queue of messages with due times that one thread runs. AndroidHost binds it
    /// to its UI thread; an await on that thread comes back to it through LooperSynchronizationContext.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Looper main = new Looper();

        private readonly object gate = new object();
        private readonly List<Message> queue = new List<Message>();
        private long sequence;
        private int running;

        private Looper()
        {
        }

        public static Looper MainLooper => main;

        /// <summary>
        /// Only the bound UI thread gets a looper here, while Android also returns one for any
        /// thread that has called Looper.prepare.
        /// </summary>
        public static Looper MyLooper() => main.IsCurrentThread ? main : null;

        public bool IsCurrentThread => BoundThread == Thread.CurrentThread;

        internal Thread BoundThread { get; private set; }

        internal bool IsIdle
        {
            get
            {
                lock (gate)
                {
                    return running == 0 && !queue.Any(m => m.Due <= DateTime.UtcNow);
                }
            }
        }

        internal DateTime LastActivity { get; private set; } = DateTime.UtcNow;

        /// <summary>Makes the calling thread the UI thread (if no thread is yet).</summary>
        internal void Bind(Thread thread)
        {
            lock (gate)
            {
                if (BoundThread == null || !BoundThread.IsAlive)
                {
                    BoundThread = thread;
                }
            }

            if (thread == Thread.CurrentThread)
            {
                SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            }
        }

        internal void Post(Action action, long delayMillis = 0, object token = null)
        {
            lock (gate)
            {
                var message = new Message
                {
                    Action = action,
                    Due = DateTime.UtcNow.AddMilliseconds(Math.Max(0, delayMillis)),
                    Sequence = sequence++,
                    Token = token,
                };
                var index = queue.FindIndex(m => m.Due > message.Due);
                queue.Insert(index < 0 ? queue.Count : index, message);
                Monitor.PulseAll(gate);
            }
        }

        internal void RemoveAll(object token)
        {
            lock (gate)
            {
                queue.RemoveAll(m => token == null ? m.Token != null : ReferenceEquals(m.Token, token));
            }
        }

        /// <summary>Runs at most one due message, waiting up to the given time for one.</summary>
        internal bool RunOne(TimeSpan wait)
        {
            Message next = null;
            var until = DateTime.UtcNow + wait;
            lock (gate)
            {
                while (true)
                {
                    var now = DateTime.UtcNow;
                    if (queue.Count > 0 && queue[0].Due <= now)
                    {
                        next = queue[0];
                        queue.RemoveAt(0);
                        running++;
                        break;
                    }

                    var remaining = until - now;
                    if (remaining <= TimeSpan.Zero)
                    {
                        return false;
                    }

                    if (queue.Count > 0 && queue[0].Due - now < remaining)
                    {
                        remaining = queue[0].Due - now;
                    }

                    Monitor.Wait(gate, remaining < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : remaining);
                }
            }

            try
            {
                next.Action();
            }
            catch (Exception exception)
            {
                AndroidHost.ReportCrash(exception);
            }
            finally
            {
                lock (gate)
                {
                    running--;
                    LastActivity = DateTime.UtcNow;
                }
            }

            return true;
        }

        private sealed class Message
        {
            public Action Action;
            public DateTime Due;
            public long Sequence;
            public object Token;
        }
    }

    /// <summary>Sends await continuations of the UI thread back to the main looper.</summary>
    internal sealed class LooperSynchronizationContext : SynchronizationContext
    {
        private readonly Looper looper;

        public LooperSynchronizationContext(Looper looper)
        {
            this.looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => AndroidHost.Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// Android throws when the calling thread has no looper, but this stub falls back to the
        /// main looper instead.
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            Looper.Post(action, 0, this);
            return true;
        }

        public bool Post(Java.Lang.IRunnable runnable) => Post(runnable.Run);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.Post(action, delayMillis, this);
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis) => PostDelayed(runnable.Run, delayMillis);

        public void RemoveCallbacksAndMessages(Java.Lang.Object token)
        {
            // The token is ignored, so every message this handler posted is removed. Android does
            // this only for a null token and otherwise removes just the messages carrying that
            // token.
            Looper.RemoveAll(this);
        }
    }
}

namespace Android.Util
{
    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7,
    }

    public sealed class Log
    {
        public static int Verbose(string tag, string msg) => AndroidHost.WriteLog(LogPriority.Verbose, tag, msg);
        public static int Debug(string tag, string msg) => AndroidHost.WriteLog(LogPriority.Debug, tag, msg);
        public static int Info(string tag, string msg) => AndroidHost.WriteLog(LogPriority.Info, tag, msg);
        public static int Warn(string tag, string msg) => AndroidHost.WriteLog(LogPriority.Warn, tag, msg);
        public static int Error(string tag, string msg) => AndroidHost.WriteLog(LogPriority.Error, tag, msg);
        public static int Wtf(string tag, string msg) => AndroidHost.WriteLog(LogPriority.Assert, tag, msg);
    }

    /// <summary>The attributes of one layout element, as the inflater hands them to a view.</summary>
    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string name);
        bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// A new Android DisplayMetrics holds zeros until it is filled, but this stub starts with a
        /// 1080x1920 screen at density 3.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 3f;
        public int DensityDpi { get; set; } = 480;
        public float ScaledDensity { get; set; } = 3f;
    }
}

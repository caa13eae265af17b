// Stand-in for Android's Android.Content, Android.Content.PM, Android.Net, Android.Provider and
// Android (Manifest, Resource) namespaces (Mono.Android), which can't run here: every context is
// one app process kept by AndroidHost, intents and broadcasts are delivered by it, and files live
// under AndroidHost.DataDirectory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string Internet = "android.permission.INTERNET";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    /// <summary>The framework's own resource ids (android:id/...).</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
            public const int Content = 0x01020002;
            public const int Home = 0x0102002c;
            public const int Message = 0x0102000b;
            public const int Text1 = 0x01020014;
            public const int Text2 = 0x01020015;
            public const int Title = 0x01020016;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Locale = 4,
        Keyboard = 16,
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
        Density = 4096,
        LayoutDirection = 8192,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        FullSensor = 10,
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public string Scheme
        {
            get
            {
                var colon = text.IndexOf(':');
                return colon > 0 ? text.Substring(0, colon) : null;
            }
        }

        public string SchemeSpecificPart => Scheme == null ? text : text.Substring(Scheme.Length + 1);

        /// <summary>
        /// The path comes from System.Uri.AbsolutePath, which keeps percent-encoding, whereas
        /// Android's getPath returns it decoded. When the text is not an absolute URI, the whole
        /// text is returned unchanged. LastPathSegment below is split from this path and stays
        /// encoded too.
        /// </summary>
        public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri.AbsolutePath : text;

        public string Host => System.Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri.Host : null;

        public string LastPathSegment => Path?.Split('/').LastOrDefault(s => s.Length > 0);

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri other && other.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Android.Provider
{
    public sealed class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionSettings = "android.settings.SETTINGS";
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x00000001,
        ReorderToFront = 0x00020000,
        ClearTask = 0x00008000,
        ExcludeFromRecents = 0x00800000,
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000,
    }

    [Flags]
    public enum ReceiverFlags
    {
        VisibleToInstantApps = 1,
        Exported = 2,
        NotExported = 4,
    }

    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface IDialogInterface : IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnShowListener : IJavaObject
    {
        void OnShow(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnDismissListener : IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnCancelListener : IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    /// <summary>
    /// A context of the single app process: package, resources, files, services, broadcasts and
    /// activity starts all go to AndroidHost.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string UsbService = "usb";

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual string PackageName => AndroidHost.PackageName;

        public virtual Resources Resources => Resources.Current;

        public virtual Context ApplicationContext => (Context)AndroidHost.Application ?? this;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual Java.IO.File FilesDir => AndroidHost.AppDirectory("files");

        public virtual Java.IO.File CacheDir => AndroidHost.AppDirectory("cache");

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            return AndroidHost.ExternalDirectory(type);
        }

        public virtual Java.Lang.Object GetSystemService(string name) => AndroidHost.GetSystemService(name);

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual Permission CheckSelfPermission(string permission) => AndroidHost.CheckPermission(permission);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            return RegisterReceiver(receiver, filter, ReceiverFlags.Exported);
        }

        /// <summary>
        /// The flags are ignored and the receiver is simply handed to AndroidHost. This always
        /// returns null, whereas Android returns the current sticky broadcast that matches the
        /// filter, if there is one.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ReceiverFlags flags)
        {
            AndroidHost.RegisterReceiver(this, receiver, filter);
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            AndroidHost.UnregisterReceiver(receiver);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            AndroidHost.SendBroadcast(intent);
        }

        public virtual void StartActivity(Intent intent)
        {
            AndroidHost.StartActivity(this, intent, -1);
        }
    }

    public class ContextWrapper : Context
    {
        protected ContextWrapper()
        {
        }

        /// <summary>
        /// The base context is only stored: nothing is forwarded to it, and every inherited Context
        /// member still goes to AndroidHost. On Android, a ContextWrapper passes each call on to
        /// its base context.
        /// </summary>
        public ContextWrapper(Context baseContext)
        {
            BaseContext = baseContext;
        }

        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context BaseContext { get; internal set; }
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        private ContentResolver()
        {
        }

        /// <summary>The MIME type of a content or file URI, from its file name.</summary>
        public string GetType(Android.Net.Uri uri)
        {
            // The MIME type is guessed here from the file extension alone, with
            // application/octet-stream for any extension not listed and for a null URI. On
            // Android, the content provider that owns a content URI answers instead, and the
            // result can be null.
            var name = uri?.LastPathSegment ?? string.Empty;
            switch (System.IO.Path.GetExtension(name).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".pdf": return "application/pdf";
                case ".wav": return "audio/x-wav";
                case ".txt": return "text/plain";
                case ".json": return "application/json";
                default: return "application/octet-stream";
            }
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver()
        {
        }

        protected BroadcastReceiver(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();
        private readonly List<string> categories = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action) => actions.Add(action);
        public void AddCategory(string category) => categories.Add(category);
        public bool HasAction(string action) => actions.Contains(action);
        public int CountActions() => actions.Count;
        public string GetAction(int index) => actions[index];
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly List<string> categories = new List<string>();
        private Bundle extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// Only the type is recorded; packageContext is ignored. On Android, this constructor
        /// builds a ComponentName from the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(Intent original)
        {
            Action = original.Action;
            Data = original.Data;
            Type = original.Type;
            Flags = original.Flags;
            ComponentType = original.ComponentType;
            categories.AddRange(original.categories);
            if (original.extras != null)
            {
                extras = new Bundle(original.extras);
            }
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ICollection<string> Categories => categories;
        public Bundle Extras => extras == null ? null : new Bundle(extras);

        /// <summary>The class an explicit intent names (Intent(Context, Type)); null when implicit.</summary>
        public Type ComponentType { get; private set; }

        /// <summary>
        /// The target is kept in ChooserTarget, not in the ExtraIntent extra where Android puts it.
        /// So the target is absent from Extras, and the Intent copy constructor does not carry it
        /// over.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.ChooserTarget = target;
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        /// <summary>The intent a chooser offers to the other apps.</summary>
        internal Intent ChooserTarget { get; private set; }

        private Bundle Bundle => extras ??= new Bundle();

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddCategory(string category)
        {
            categories.Add(category);
            return this;
        }

        public bool HasCategory(string category) => categories.Contains(category);

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetClass(Context packageContext, Type type)
        {
            ComponentType = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Bundle.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            Bundle.PutStringArray(name, value);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            Bundle.PutInt(name, value);
            return this;
        }

        public Intent PutExtra(string name, long value)
        {
            Bundle.PutLong(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            Bundle.PutBoolean(name, value);
            return this;
        }

        public Intent PutExtra(string name, double value)
        {
            Bundle.PutDouble(name, value);
            return this;
        }

        public Intent PutExtra(string name, Bundle value)
        {
            Bundle.PutBundle(name, value);
            return this;
        }

        public Intent PutExtras(Bundle bundle)
        {
            Bundle.PutAll(bundle);
            return this;
        }

        public bool HasExtra(string name) => extras?.ContainsKey(name) == true;
        public string GetStringExtra(string name) => extras?.GetString(name);
        public string[] GetStringArrayExtra(string name) => extras?.GetStringArray(name);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => extras == null ? defaultValue : extras.GetLong(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => extras == null ? defaultValue : extras.GetDouble(name, defaultValue);
        public Bundle GetBundleExtra(string name) => extras?.GetBundle(name);

        internal object RawExtra(string name) => extras?.Raw(name);

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null)
            {
                parts.Add("act=" + Action);
            }

            if (categories.Count > 0)
            {
                parts.Add("cat=[" + string.Join(",", categories) + "]");
            }

            if (Data != null)
            {
                parts.Add("dat=" + Data);
            }

            if (Type != null)
            {
                parts.Add("typ=" + Type);
            }

            if (ComponentType != null)
            {
                parts.Add("cmp=" + ComponentType.Name);
            }

            if (extras != null && !extras.IsEmpty)
            {
                parts.Add("extras=" + extras);
            }

            if (ChooserTarget != null)
            {
                parts.Add("target={" + ChooserTarget + "}");
            }

            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources: ids from the app's Resource class (see ResourceIdMap), strings from
    /// Resources/values/strings.xml, and the screen's metrics.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Current = new Resources();

        private Resources()
        {
        }

        public Android.Util.DisplayMetrics DisplayMetrics => AndroidHost.DisplayMetrics;

        /// <summary>The id of the named resource (name, or type/name), or 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }

            // Any package prefix before the colon is dropped, and defPackage is never read, so
            // every name is looked up among the app's ids. For example, "android:id/content"
            // becomes type "id" and name "content", giving the app's own id of that name, or 0 if
            // there is none. Android would return the framework's Content id instead.
            var colon = name.IndexOf(':');
            if (colon >= 0)
            {
                name = name.Substring(colon + 1);
            }

            var slash = name.IndexOf('/');
            if (slash >= 0)
            {
                defType = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }

            return ResourceIdMap.GetId(defType, name);
        }

        public string GetString(int id)
        {
            var name = ResourceIdMap.GetName(id);
            var value = name == null ? null : Android.Views.ResourceFiles.GetString(name);
            return value ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        public string GetResourceEntryName(int resid)
        {
            return ResourceIdMap.GetName(resid) ?? throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    /// <summary>
    /// The registry of the app's resource ids, read by reflection from its Resource class (the one
    /// Resource.designer.cs declares, with nested Id, Layout, Menu, Drawable, String... classes of
    /// const ints). AndroidHost registers the class that the app assembly's
    /// [assembly: ResourceDesigner("...", IsApplication = true)] names; Register can also be called
    /// directly. The layout and menu files are read from ResourceDirectory, by default the
    /// "Resources" folder next to the assembly that holds the Resource class.
    /// </summary>
    public static class ResourceIdMap
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<(string type, string name), int> Ids = new Dictionary<(string, string), int>();
        private static readonly Dictionary<int, (string type, string name)> Names = new Dictionary<int, (string, string)>();
        private static string resourceDirectory;
        private static bool searched;

        static ResourceIdMap()
        {
            foreach (var field in typeof(Android.Resource.Id).GetFields())
            {
                var id = (int)field.GetRawConstantValue();
                Names[id] = ("id", "android:" + char.ToLowerInvariant(field.Name[0]) + field.Name.Substring(1));
            }
        }

        /// <summary>The folder that holds layout/, menu/, values/ and drawable/.</summary>
        public static string ResourceDirectory
        {
            get
            {
                EnsureRegistered();
                return resourceDirectory ?? System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
            }
            set => resourceDirectory = value;
        }

        public static Type RegisteredType { get; private set; }

        public static void Register(Type resourceClass)
        {
            lock (Gate)
            {
                RegisteredType = resourceClass;
                searched = true;
                foreach (var nested in resourceClass.GetNestedTypes())
                {
                    var type = TypeName(nested.Name);
                    foreach (var field in nested.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                    {
                        if (field.FieldType != typeof(int))
                        {
                            continue;
                        }

                        var id = field.IsLiteral ? (int)field.GetRawConstantValue() : (int)field.GetValue(null);
                        Ids[(type, field.Name)] = id;
                        Names[id] = (type, field.Name);
                    }
                }

                if (resourceDirectory == null && !string.IsNullOrEmpty(resourceClass.Assembly.Location))
                {
                    resourceDirectory = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(resourceClass.Assembly.Location), "Resources");
                }
            }
        }

        internal static int AddId(string name)
        {
            lock (Gate)
            {
                if (!Ids.TryGetValue(("id", name), out var id))
                {
                    id = 0x7f7f0000 + Ids.Count(p => p.Value >= 0x7f7f0000);
                    Ids[("id", name)] = id;
                    Names[id] = ("id", name);
                }

                return id;
            }
        }

        /// <summary>The id of type/name (e.g. "id", "BtnNext"), or 0.</summary>
        public static int GetId(string type, string name)
        {
            EnsureRegistered();
            if (type == "id" && name != null && name.StartsWith("android:", StringComparison.Ordinal))
            {
                return Names.FirstOrDefault(p => p.Value == ("id", name)).Key;
            }

            lock (Gate)
            {
                return type != null && name != null && Ids.TryGetValue((type, name), out var id) ? id : 0;
            }
        }

        /// <summary>The entry name of an id (e.g. "BtnNext"), or null.</summary>
        public static string GetName(int id)
        {
            EnsureRegistered();
            lock (Gate)
            {
                return Names.TryGetValue(id, out var entry) ? entry.name : null;
            }
        }

        /// <summary>The type of an id (e.g. "layout"), or null.</summary>
        public static string GetTypeName(int id)
        {
            EnsureRegistered();
            lock (Gate)
            {
                return Names.TryGetValue(id, out var entry) ? entry.type : null;
            }
        }

        /// <summary>Registers the app's Resource class named by a ResourceDesigner attribute, once.</summary>
        internal static void EnsureRegistered()
        {
            if (searched)
            {
                return;
            }

            searched = true;
            var assemblies = new List<System.Reflection.Assembly>();
            if (AndroidHost.Application != null)
            {
                assemblies.Add(AndroidHost.Application.GetType().Assembly);
            }

            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            foreach (var assembly in assemblies)
            {
                if (RegisterFrom(assembly))
                {
                    return;
                }
            }
        }

        internal static bool RegisterFrom(System.Reflection.Assembly assembly)
        {
            if (assembly.IsDynamic)
            {
                return false;
            }

            foreach (var attribute in assembly.GetCustomAttributes(typeof(ResourceDesignerAttribute), false).Cast<ResourceDesignerAttribute>())
            {
                var type = attribute.IsApplication ? assembly.GetType(attribute.FullName) : null;
                if (type != null)
                {
                    Register(type);
                    return true;
                }
            }

            return false;
        }

        private static string TypeName(string nestedClassName)
        {
            switch (nestedClassName)
            {
                case "Attribute": return "attr";
                case "Boolean": return "bool";
                case "Dimension": return "dimen";
                default: return nestedClassName.ToLowerInvariant();
            }
        }
    }
}

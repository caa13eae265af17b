// Stand-in for the Android system itself (the activity manager, window manager, main looper,
// package manager and the user at the screen), which can't run here. AndroidHost does their part
// for the one app in this process: it starts the app's Application class and activities and drives
// their lifecycle, runs the UI thread's message loop, keeps the open dialogs, toasts,
// notifications and the screens of other apps the app opened, and lets a runner read the screen
// and act as the user (tap, type, pick a row or menu item, answer a dialog, press back).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Hardware.Usb;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Chip;
using Google.Android.Material.TextField;

namespace Android.App
{
    public static class AndroidHost
    {
        private static readonly object Gate = new object();
        private static readonly List<Activity> Stack = new List<Activity>();
        private static readonly List<Intent> SystemScreenStack = new List<Intent>();
        private static readonly List<Intent> SystemIntentLog = new List<Intent>();
        private static readonly List<Dialog> OpenDialogs = new List<Dialog>();
        private static readonly List<string> ToastLog = new List<string>();
        private static readonly List<string> LogLines = new List<string>();
        private static readonly List<Exception> CrashLog = new List<Exception>();
        private static readonly SortedDictionary<int, PostedNotification> NotificationMap = new SortedDictionary<int, PostedNotification>();
        private static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> Receivers =
            new List<(Context, BroadcastReceiver, IntentFilter)>();

        private static string packageName;
        private static string dataDirectory;
        private static UsbManager usbManager;
        private static NotificationManager notificationManager;
        private static int toastsShownAtLastDescribe;

        /// <summary>Reports an exception that escaped a message on the UI thread (the app "crashed").</summary>
        public static event Action<Exception> Crashed;

        // ------------------------------------------------------------------ settings

        /// <summary>The app's package: from AndroidManifest.xml next to the Resources folder or the
        /// app, else the Application class's namespace in lower case.</summary>
        public static string PackageName
        {
            get => packageName ??= ReadManifestPackage() ?? Application?.GetType().Namespace?.ToLowerInvariant() ?? "app";
            set => packageName = value;
        }

        /// <summary>Where the app's files (FilesDir, GetExternalFilesDir) go. Default: the
        /// ANDROID_STANDIN_DATA environment variable, else android-standin in the temp folder.</summary>
        public static string DataDirectory
        {
            get => dataDirectory ??= System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_DATA")
                ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-standin");
            set => dataDirectory = value;
        }

        /// <summary>The API level Build.VERSION.SdkInt reports (33, Android 13, by default).</summary>
        public static int SdkInt { get; set; } = 33;

        public static DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>How the "user" answers runtime permission requests.</summary>
        public static bool GrantPermissionsOnRequest { get; set; } = true;

        /// <summary>Permissions the app does not hold (all others count as granted).</summary>
        public static ISet<string> DeniedPermissions { get; } = new HashSet<string>();

        /// <summary>Where Log (logcat) lines are written as they come; null keeps them in Logcat only.</summary>
        public static TextWriter LogWriter { get; set; }

        // ------------------------------------------------------------------ state

        public static Application Application { get; private set; }

        /// <summary>The app's activities, bottom of the back stack first.</summary>
        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (Gate)
                {
                    return Stack.ToList();
                }
            }
        }

        /// <summary>The activity on top of the back stack (null when the app shows none).</summary>
        public static Activity CurrentActivity
        {
            get
            {
                lock (Gate)
                {
                    return Stack.LastOrDefault();
                }
            }
        }

        /// <summary>The other app's screen (settings, viewer, chooser, home) shown over the app, if any.</summary>
        public static Intent SystemScreen
        {
            get
            {
                lock (Gate)
                {
                    return SystemScreenStack.LastOrDefault();
                }
            }
        }

        /// <summary>Every intent the app sent to other apps (settings pages, viewers, the chooser, home).</summary>
        public static IReadOnlyList<Intent> SystemIntents
        {
            get
            {
                lock (Gate)
                {
                    return SystemIntentLog.ToList();
                }
            }
        }

        /// <summary>The dialog on top, or null.</summary>
        public static ShownDialog Dialog
        {
            get
            {
                lock (Gate)
                {
                    var dialog = OpenDialogs.LastOrDefault();
                    return dialog == null ? null : new ShownDialog(dialog);
                }
            }
        }

        public static IReadOnlyList<ShownDialog> Dialogs
        {
            get
            {
                lock (Gate)
                {
                    return OpenDialogs.Select(d => new ShownDialog(d)).ToList();
                }
            }
        }

        public static IReadOnlyList<string> Toasts
        {
            get
            {
                lock (Gate)
                {
                    return ToastLog.ToList();
                }
            }
        }

        public static IReadOnlyList<PostedNotification> Notifications
        {
            get
            {
                lock (Gate)
                {
                    return NotificationMap.Values.ToList();
                }
            }
        }

        public static IReadOnlyList<string> Logcat
        {
            get
            {
                lock (Gate)
                {
                    return LogLines.ToList();
                }
            }
        }

        public static IReadOnlyList<Exception> Crashes
        {
            get
            {
                lock (Gate)
                {
                    return CrashLog.ToList();
                }
            }
        }

        internal static List<Application.IActivityLifecycleCallbacks> LifecycleCallbacks { get; } = new List<Application.IActivityLifecycleCallbacks>();
        internal static Dictionary<string, NotificationChannel> NotificationChannels { get; } = new Dictionary<string, NotificationChannel>();

        /// <summary>content:// URIs handed out by FileProvider, and the files they stand for.</summary>
        public static IDictionary<string, string> SharedFiles { get; } = new Dictionary<string, string>();

        private static Activity Top => Stack.LastOrDefault();

        // ------------------------------------------------------------------ UI thread

        public static bool IsUiThread => Looper.MainLooper.IsCurrentThread;

        /// <summary>Starts a dedicated UI thread that runs the main looper for good; from then on every
        /// host call from another thread is carried out on it.</summary>
        public static void StartUiThread()
        {
            lock (Gate)
            {
                var bound = Looper.MainLooper.BoundThread;
                if (bound != null && bound.IsAlive)
                {
                    return;
                }

                using (var ready = new ManualResetEventSlim())
                {
                    var thread = new Thread(() =>
                    {
                        Looper.MainLooper.Bind(Thread.CurrentThread);
                        ready.Set();
                        while (true)
                        {
                            Looper.MainLooper.RunOne(TimeSpan.FromMilliseconds(250));
                        }
                    })
                    {
                        IsBackground = true,
                        Name = "main",
                    };
                    thread.Start();
                    ready.Wait();
                }
            }
        }

        /// <summary>Makes the calling thread the UI thread; it then runs messages with RunPending or
        /// WaitForIdle (single-threaded use, e.g. in tests).</summary>
        public static void UseCurrentThreadAsUiThread()
        {
            Looper.MainLooper.Bind(Thread.CurrentThread);
            if (!IsUiThread)
            {
                throw new InvalidOperationException("Another thread is already the UI thread.");
            }
        }

        public static void Post(Action action) => Looper.MainLooper.Post(action);

        public static void Invoke(Action action) => Invoke<object>(() =>
        {
            action();
            return null;
        });

        /// <summary>Runs the function on the UI thread and returns its result (its exception is
        /// thrown here). With no UI thread yet, the calling thread becomes it.</summary>
        public static T Invoke<T>(Func<T> function)
        {
            var looper = Looper.MainLooper;
            if (looper.BoundThread == null || !looper.BoundThread.IsAlive)
            {
                looper.Bind(Thread.CurrentThread);
            }

            if (looper.IsCurrentThread)
            {
                return function();
            }

            var result = default(T);
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                looper.Post(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception exception)
                    {
                        error = ExceptionDispatchInfo.Capture(exception);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            error?.Throw();
            return result;
        }

        /// <summary>On the UI thread: runs the messages that are due now; returns how many ran.</summary>
        public static int RunPending()
        {
            UseCurrentThreadAsUiThread();
            var count = 0;
            while (Looper.MainLooper.RunOne(TimeSpan.Zero))
            {
                count++;
            }

            return count;
        }

        /// <summary>Waits until the UI thread has had nothing to do for the quiet time (default
        /// 200 ms); on the UI thread itself this runs the messages meanwhile. False on timeout.</summary>
        public static bool WaitForIdle(TimeSpan? quiet = null, TimeSpan? timeout = null)
        {
            var quietTime = quiet ?? TimeSpan.FromMilliseconds(200);
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30));
            var looper = Looper.MainLooper;
            if (looper.BoundThread == null || !looper.BoundThread.IsAlive)
            {
                looper.Bind(Thread.CurrentThread);
            }

            if (IsUiThread)
            {
                var lastWork = DateTime.UtcNow;
                while (DateTime.UtcNow < end)
                {
                    if (looper.RunOne(TimeSpan.FromMilliseconds(10)))
                    {
                        lastWork = DateTime.UtcNow;
                    }
                    else if (DateTime.UtcNow - lastWork >= quietTime)
                    {
                        return true;
                    }
                }

                return false;
            }

            while (DateTime.UtcNow < end)
            {
                if (looper.IsIdle && DateTime.UtcNow - looper.LastActivity >= quietTime)
                {
                    return true;
                }

                Thread.Sleep(10);
            }

            return false;
        }

        // ------------------------------------------------------------------ starting the app

        /// <summary>Creates the app's Application class (its (IntPtr, JniHandleOwnership) or
        /// parameterless constructor), registers its Resource class and runs OnCreate.</summary>
        public static Application StartApplication(Type applicationType)
        {
            return Invoke(() =>
            {
                if (Application != null)
                {
                    return Application;
                }

                ResourceIdMap.RegisterFrom(applicationType.Assembly);
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                var handleConstructor = applicationType.GetConstructor(flags, null, new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
                var app = handleConstructor != null
                    ? (Application)handleConstructor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer })
                    : (Application)Activator.CreateInstance(applicationType, true);
                Application = app;
                WriteLog(LogPriority.Info, "ActivityThread", "Starting application " + applicationType.FullName + " (" + PackageName + ")");
                app.OnCreate();
                return app;
            });
        }

        public static T StartApplication<T>() where T : Application => (T)StartApplication(typeof(T));

        /// <summary>Starts the activity marked [Activity(MainLauncher = true)], as the launcher icon does.</summary>
        public static Activity LaunchMainActivity()
        {
            var type = FindMainActivity() ?? throw new InvalidOperationException("No activity has [Activity(MainLauncher = true)].");
            var intent = new Intent(Application, type);
            intent.SetAction(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryLauncher);
            intent.AddFlags(ActivityFlags.NewTask);
            return Launch(intent);
        }

        public static Activity Launch(Type activityType)
        {
            return Launch(new Intent(Application, activityType).AddFlags(ActivityFlags.NewTask));
        }

        /// <summary>Starts an activity now (on the UI thread) and returns it once resumed.</summary>
        public static Activity Launch(Intent intent)
        {
            return Invoke(() =>
            {
                if (Application == null)
                {
                    StartApplication(typeof(Application));
                }

                return ExecuteStart(Application, intent, -1);
            });
        }

        /// <summary>Leaves the other app's screen and brings the app back (relaunching it when it has
        /// no activity left).</summary>
        public static void ReturnToApp()
        {
            Invoke(() =>
            {
                SystemScreenStack.Clear();
                if (Top != null)
                {
                    BringToFront(Top);
                }
                else if (FindMainActivity() != null)
                {
                    LaunchMainActivity();
                }
            });
        }

        /// <summary>Delivers a Firebase message to the app's services registered for
        /// com.google.firebase.MESSAGING_EVENT (on a worker thread, as Firebase does).</summary>
        public static Task DeliverPushMessage(string title, string body, IDictionary<string, string> data = null)
        {
            var services = AppTypes().Where(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT"))).ToList();
            var message = new Firebase.Messaging.RemoteMessage(data,
                title == null && body == null ? null : new Firebase.Messaging.RemoteMessage.Notification(title, body));
            // Each message goes to a fresh service instance after OnCreate, and it always reaches
            // OnMessageReceived. With Firebase, a message carrying a notification payload that
            // arrives while the app is in the background is shown in the system tray instead, and
            // OnMessageReceived is not called.
            return Task.Run(() =>
            {
                foreach (var type in services)
                {
                    var service = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(type, true);
                    service.BaseContext = Application;
                    service.OnCreate();
                    service.OnMessageReceived(message);
                }
            });
        }

        /// <summary>Taps a posted notification: sends its content intent (and clears an auto-cancel one).</summary>
        public static void TapNotification(int id)
        {
            Invoke(() =>
            {
                if (!NotificationMap.TryGetValue(id, out var posted))
                {
                    throw new InvalidOperationException("No notification " + id + ".");
                }

                if (posted.Notification.AutoCancel)
                {
                    NotificationMap.Remove(id);
                }

                posted.Notification.ContentIntent?.Send();
            });
        }

        // ------------------------------------------------------------------ reading the screen

        /// <summary>The id name of a view (e.g. "LoginBtn"), or null.</summary>
        public static string IdName(View view) => view == null || view.Id == 0 ? null : ResourceIdMap.GetName(view.Id);

        /// <summary>The views on the screen with that id, in layout order: in the top dialog when one is
        /// open, otherwise in the current activity and its action bar menu.</summary>
        public static IReadOnlyList<View> FindViews(string idName)
        {
            return Invoke(() =>
            {
                var id = ResourceIdMap.GetId("id", idName);
                return id == 0 ? new List<View>() : ScreenRoots().SelectMany(Walk).Where(v => v.Id == id).ToList();
            });
        }

        public static View FindView(string idName, int occurrence = 0)
        {
            var views = FindViews(idName);
            if (occurrence < 0 || occurrence >= views.Count)
            {
                throw new InvalidOperationException(views.Count == 0
                    ? $"No view '{idName}' on the screen."
                    : $"Only {views.Count} views '{idName}' on the screen.");
            }

            return views[occurrence];
        }

        public static T FindView<T>(string idName, int occurrence = 0) where T : View => (T)FindView(idName, occurrence);

        /// <summary>The rows a list shows (laid out first).</summary>
        public static IReadOnlyList<RecyclerView.ViewHolder> Rows(RecyclerView list)
        {
            return Invoke(() =>
            {
                list.LayoutNow();
                return list.Holders.ToList();
            });
        }

        /// <summary>The current activity's options menu (as built by OnCreateOptionsMenu).</summary>
        public static IReadOnlyList<IMenuItem> OptionsMenuItems => Invoke(() =>
            (IReadOnlyList<IMenuItem>)(Top?.OptionsMenu?.Items.Cast<IMenuItem>().ToList() ?? new List<IMenuItem>()));

        /// <summary>A text picture of the screen: activity and title, menu, visible views with their
        /// ids and texts, list rows, the open dialogs, the posted notifications and new toasts.</summary>
        public static string DescribeScreen() => Invoke(() => ScreenDescriber.Describe());

        // ------------------------------------------------------------------ acting as the user

        /// <summary>Taps a view: the view itself or, as a touch would, its nearest clickable parent.</summary>
        public static void Tap(View view) => Invoke(() =>
        {
            var target = TouchTarget(view);
            target.PerformClick();
        });

        public static void Tap(string idName, int occurrence = 0) => Tap(FindView(idName, occurrence));

        public static void LongTap(View view) => Invoke(() =>
        {
            CheckReachable(view);
            view.PerformLongClick();
        });

        /// <summary>Types text into an EditText (replacing its text), or drags a SeekBar to a value.</summary>
        public static void TypeText(View view, string text) => Invoke(() =>
        {
            CheckReachable(view);
            switch (view)
            {
                case SeekBar seekBar:
                    seekBar.Drag(int.Parse(text, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case EditText editText:
                    editText.Text = text;
                    break;
                case TextInputLayout layout when layout.EditText != null:
                    layout.EditText.Text = text;
                    break;
                default:
                    throw new InvalidOperationException($"{view} does not take typing.");
            }
        });

        public static void TypeText(string idName, string text, int occurrence = 0) => TypeText(FindView(idName, occurrence), text);

        /// <summary>Presses the keyboard's action key (Done, Next...) in a text field.</summary>
        public static void PressImeAction(View view) => Invoke(() =>
        {
            CheckReachable(view);
            var textView = view as TextView ?? (view as TextInputLayout)?.EditText ?? throw new InvalidOperationException($"{view} is not a text field.");
            textView.OnEditorAction(textView.ImeOptions == ImeAction.ImeNull ? ImeAction.Done : textView.ImeOptions);
        });

        public static void PressImeAction(string idName, int occurrence = 0) => PressImeAction(FindView(idName, occurrence));

        /// <summary>Picks a menu item: a bottom navigation tab on the screen, else an item of the
        /// options menu (its action view is tapped when it has one); "home"/"up" is the up button.</summary>
        public static void SelectMenuItem(string idName)
        {
            if (idName == "home" || idName == "up")
            {
                SelectMenuItem(Android.Resource.Id.Home);
                return;
            }

            var id = ResourceIdMap.GetId("id", idName);
            if (id == 0)
            {
                throw new InvalidOperationException($"No id '{idName}'.");
            }

            SelectMenuItem(id);
        }

        public static void SelectMenuItem(int itemId) => Invoke(() =>
        {
            var activity = Top ?? throw new InvalidOperationException("No activity is shown.");
            if (OpenDialogs.Count > 0)
            {
                throw new InvalidOperationException("A dialog is open; answer it first.");
            }

            foreach (var navigation in Walk(activity.Window.DecorView).OfType<BottomNavigationView>().Where(n => n.IsShown))
            {
                if (navigation.Menu.FindItem(itemId) != null)
                {
                    navigation.SelectItem(itemId);
                    return;
                }
            }

            if (itemId == Android.Resource.Id.Home)
            {
                var up = new Android.Views.MenuItem(new Android.Views.Menu(), 0, itemId, "Navigate up");
                if (!activity.OnOptionsItemSelected(up))
                {
                    activity.DispatchOptionsItemSelected(up);
                }

                return;
            }

            var item = activity.OptionsMenu?.Items.FirstOrDefault(i => i.ItemId == itemId)
                ?? throw new InvalidOperationException($"The menu has no item '{ResourceIdMap.GetName(itemId)}'.");
            if (!item.IsVisible || !item.IsEnabled)
            {
                throw new InvalidOperationException($"Menu item '{item}' is hidden or disabled.");
            }

            if (item.ActionView != null)
            {
                TouchTarget(item.ActionView).PerformClick();
                return;
            }

            if (!activity.OnOptionsItemSelected(item))
            {
                activity.DispatchOptionsItemSelected(item);
            }
        });

        /// <summary>Taps a list row: the row itself when clickable, else its first clickable view.</summary>
        public static void TapRow(RecyclerView list, int position) => Invoke(() =>
        {
            list.LayoutNow();
            if (position < 0 || position >= list.Holders.Count)
            {
                throw new InvalidOperationException($"The list has {list.Holders.Count} rows.");
            }

            var row = list.Holders[position].ItemView;
            CheckReachable(row);
            var target = row.Clickable ? row : Walk(row).FirstOrDefault(v => v.Clickable && v.Enabled && v.IsShown);
            if (target == null)
            {
                throw new InvalidOperationException($"Row {position} has nothing to tap.");
            }

            target.PerformClick();
        });

        public static void TapRow(string listIdName, int position, int occurrence = 0) => TapRow(FindView<RecyclerView>(listIdName, occurrence), position);

        /// <summary>The back key: cancels the top dialog, leaves another app's screen, or goes to the
        /// current activity's OnBackPressed.</summary>
        public static void PressBack() => Invoke(() =>
        {
            var dialog = OpenDialogs.LastOrDefault();
            if (dialog != null)
            {
                if (dialog.IsCancelable)
                {
                    dialog.Cancel();
                }

                return;
            }

            if (SystemScreenStack.Count > 0)
            {
                SystemScreenStack.RemoveAt(SystemScreenStack.Count - 1);
                if (SystemScreenStack.Count == 0)
                {
                    ReturnToApp();
                }

                return;
            }

            Top?.OnBackPressed();
        });

        /// <summary>Forgets all app state (between tests in one process); the UI thread stays.</summary>
        public static void Reset()
        {
            Invoke(() =>
            {
                lock (Gate)
                {
                    Stack.Clear();
                    SystemScreenStack.Clear();
                    SystemIntentLog.Clear();
                    OpenDialogs.Clear();
                    ToastLog.Clear();
                    CrashLog.Clear();
                    NotificationMap.Clear();
                    Receivers.Clear();
                    LifecycleCallbacks.Clear();
                    NotificationChannels.Clear();
                    DeniedPermissions.Clear();
                    toastsShownAtLastDescribe = 0;
                }

                Application = null;
                UsbManager.ResetGrants();
                packageName = null;
                usbManager = null;
                notificationManager = null;
            });
        }

        // ------------------------------------------------------------------ the system's side (internal)

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            var copy = new Intent(intent);
            Post(() => ExecuteStart(from, copy, requestCode));
        }

        internal static void FinishActivity(Activity activity)
        {
            activity.IsFinishing = true;
            Post(() => ExecuteFinish(activity));
        }

        internal static void InvalidateOptionsMenu(Activity activity)
        {
            activity.OptionsMenu = null;
            if (activity.State == ActivityState.Resumed)
            {
                Post(() =>
                {
                    if (activity.State == ActivityState.Resumed && activity.OptionsMenu == null)
                    {
                        BuildOptionsMenu(activity);
                    }
                });
            }
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Post(() =>
            {
                // The system's permission dialog covers the activity while it asks.
                var covered = activity.State == ActivityState.Resumed && activity == Top;
                if (covered)
                {
                    Pause(activity);
                }

                // The answer comes at once, with no dialog and no choice per permission. When
                // GrantPermissionsOnRequest is set, every requested permission is granted;
                // otherwise each keeps whatever DeniedPermissions says. Android instead lets the
                // user answer, or refuses without asking after a permanent denial.
                var results = permissions.Select(p =>
                {
                    if (GrantPermissionsOnRequest)
                    {
                        DeniedPermissions.Remove(p);
                    }

                    return CheckPermission(p);
                }).ToArray();
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
                if (covered && activity == Top && activity.State == ActivityState.Paused)
                {
                    Resume(activity);
                }
            });
        }

        internal static Permission CheckPermission(string permission)
        {
            lock (Gate)
            {
                // Any permission not in DeniedPermissions counts as granted here, including one
                // the manifest never declares. Android denies undeclared permissions, and
                // dangerous ones the user has not granted.
                return DeniedPermissions.Contains(permission) ? Permission.Denied : Permission.Granted;
            }
        }

        internal static void DispatchLifecycle(Activity activity, Action<Application.IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in LifecycleCallbacks.ToList())
            {
                call(callback);
            }
        }

        internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Gate)
            {
                Receivers.Add((context, receiver, filter));
            }
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Gate)
            {
                if (Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>Delivers a broadcast to the matching registered receivers on the UI thread.</summary>
        public static void SendBroadcast(Intent intent)
        {
            var copy = new Intent(intent);
            Post(() =>
            {
                List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> targets;
                lock (Gate)
                {
                    // Receivers match on the action alone; categories, data and scheme in the
                    // filter are ignored, unlike Android's intent matching. Only receivers
                    // registered at run time get the broadcast; receivers declared in the manifest
                    // do not.
                    targets = Receivers.Where(r => r.Filter.HasAction(copy.Action)).ToList();
                }

                foreach (var target in targets)
                {
                    target.Receiver.OnReceive(target.Context, copy);
                }
            });
        }

        /// <summary>Starts the app's activity that has an intent filter for the action and, under the
        /// same name, a device filter (an @xml resource of usb-device elements) that the device's
        /// vendor and product ids match.</summary>
        internal static void StartActivityForUsbDevice(string action, UsbDeviceDescriptor device)
        {
            // Only vendor-id and product-id are compared, and a missing attribute matches any
            // device. Android's USB device filter also matches class, subclass, protocol and the
            // name and serial attributes, which this code ignores.
            bool Matches(XElement filter, string attribute, int id) => filter.Attribute(attribute) == null || (int)filter.Attribute(attribute) == id;
            var type = AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action))
                && t.GetCustomAttributes<MetaDataAttribute>().Any(m => m.Name == action && ResourceFiles.Xml(ResourceFiles.ResolveReference(m.Resource))
                    .Elements("usb-device").Any(f => Matches(f, "vendor-id", device.VendorId) && Matches(f, "product-id", device.ProductId))));
            if (type != null && Application != null)
            {
                var intent = new Intent(Application, type).SetAction(action).PutExtra(UsbManager.ExtraDevice, device.DeviceName).AddFlags(ActivityFlags.NewTask);
                Post(() => ExecuteStart(Application, intent, -1));
            }
        }

        internal static Java.Lang.Object GetSystemService(string name)
        {
            lock (Gate)
            {
                switch (name)
                {
                    case Context.UsbService:
                        return usbManager ??= new UsbManager();
                    case Context.NotificationService:
                        return notificationManager ??= new NotificationManager();
                    default:
                        // Any other service name gives null here, where Android returns a manager
                        // for many more names, such as connectivity or location.
                        return null;
                }
            }
        }

        internal static Java.IO.File AppDirectory(string kind)
        {
            var path = System.IO.Path.Combine(DataDirectory, "data", PackageName, kind);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal static Java.IO.File ExternalDirectory(string type)
        {
            var path = System.IO.Path.Combine(DataDirectory, "external", "Android", "data", PackageName, "files", type ?? string.Empty);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal static int WriteLog(LogPriority priority, string tag, string message)
        {
            var line = "VDIWEA"[Math.Max(0, Math.Min(5, (int)priority - 2))] + "/" + tag + ": " + message;
            lock (Gate)
            {
                LogLines.Add(line);
                if (LogLines.Count > 5000)
                {
                    LogLines.RemoveRange(0, 1000);
                }

                LogWriter?.WriteLine(line);
            }

            return message?.Length ?? 0;
        }

        internal static void RecordToast(string text)
        {
            lock (Gate)
            {
                ToastLog.Add(text);
            }

            WriteLog(LogPriority.Info, "Toast", text);
        }

        internal static void PostNotification(int id, Notification notification)
        {
            lock (Gate)
            {
                // The notification is kept whatever its channel and whatever DeniedPermissions
                // holds. Android 8 and later drop a notification whose channel was never created,
                // and Android 13 shows none without POST_NOTIFICATIONS. Entries are keyed by id
                // only, with no tag as in Android's notify(tag, id, ...).
                NotificationMap[id] = new PostedNotification(id, notification);
            }
        }

        internal static void CancelNotification(int id)
        {
            lock (Gate)
            {
                NotificationMap.Remove(id);
            }
        }

        internal static void DialogShown(Dialog dialog)
        {
            lock (Gate)
            {
                if (!OpenDialogs.Contains(dialog))
                {
                    OpenDialogs.Add(dialog);
                }
            }
        }

        internal static void DialogHidden(Dialog dialog)
        {
            lock (Gate)
            {
                OpenDialogs.Remove(dialog);
            }
        }

        internal static void ReportCrash(Exception exception)
        {
            lock (Gate)
            {
                CrashLog.Add(exception);
            }

            WriteLog(LogPriority.Error, "AndroidRuntime", "FATAL EXCEPTION: main " + exception);
            var handler = Crashed;
            if (handler != null)
            {
                handler(exception);
            }
            else
            {
                Console.Error.WriteLine("FATAL EXCEPTION: main");
                Console.Error.WriteLine(exception);
            }
        }

        // ------------------------------------------------------------------ activity lifecycle

        private static Activity ExecuteStart(Context from, Intent intent, int requestCode)
        {
            var type = intent.ComponentType;
            if (type == null)
            {
                // Every intent without an explicit activity class is treated as another app's
                // screen, even when one of the app's own activities has a matching filter, and it
                // never throws ActivityNotFoundException as Android does when nothing handles it.
                // The request code is dropped, so an activity that asked for a result gets no
                // onActivityResult when the user comes back, where Android would deliver one
                // (canceled on back).
                OpenSystemScreen(intent);
                return null;
            }

            if (!typeof(Activity).IsAssignableFrom(type))
            {
                throw new Java.Lang.IllegalArgumentException("Unable to find explicit activity class " + type.FullName);
            }

            WriteLog(LogPriority.Info, "ActivityTaskManager", "START " + intent);
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            // Only singleTop is honored from the attribute. SingleTask and SingleInstance start a
            // new instance like the standard mode, while Android would reuse an existing one,
            // clear the activities above it and call onNewIntent.
            var singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || attribute?.LaunchMode == LaunchMode.SingleTop;
            SystemScreenStack.Clear();

            // Tasks are not modelled: all activities share one back stack. NewTask has an effect
            // only together with ClearTask, which tears down every activity in the stack.
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask) && intent.Flags.HasFlag(ActivityFlags.NewTask))
            {
                foreach (var old in Enumerable.Reverse(Stack).ToList())
                {
                    Teardown(old);
                }
            }
            else if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
            {
                var index = Stack.FindLastIndex(a => a.GetType() == type && !a.IsFinishing);
                if (index >= 0)
                {
                    foreach (var above in Enumerable.Reverse(Stack.Skip(index + 1)).ToList())
                    {
                        Teardown(above);
                    }

                    var existing = Stack[index];
                    if (singleTop)
                    {
                        existing.Intent = intent;
                        existing.PerformNewIntent(intent);
                        BringToFront(existing);
                        return existing;
                    }

                    Teardown(existing);
                }
            }
            else if (singleTop && Top != null && Top.GetType() == type && !Top.IsFinishing)
            {
                Top.Intent = intent;
                Top.PerformNewIntent(intent);
                BringToFront(Top);
                return Top;
            }

            var previous = Top;
            if (previous != null && previous.State == ActivityState.Resumed)
            {
                Pause(previous);
            }

            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.BaseContext = Application;
            activity.Intent = intent;
            // An activity without a Label gets whatever ResolveText returns for null here; Android
            // falls back to the application's label.
            activity.Title = ResourceFiles.ResolveText(attribute?.Label);
            activity.LaunchedWithNoHistory = intent.Flags.HasFlag(ActivityFlags.NoHistory) || attribute?.NoHistory == true;
            if (requestCode >= 0 && from is Activity caller)
            {
                activity.ResultTarget = caller;
                activity.RequestCode = requestCode;
            }

            lock (Gate)
            {
                Stack.Add(activity);
            }

            try
            {
                Create(activity);
                Start(activity);
                Resume(activity);
            }
            catch
            {
                // The new activity failed to come up: drop it and give the screen back.
                lock (Gate)
                {
                    Stack.Remove(activity);
                }

                activity.State = ActivityState.Destroyed;
                if (previous != null && Stack.Contains(previous))
                {
                    BringToFront(previous);
                }

                // On Android, an exception while an activity comes up would end the process. Here
                // the app survives: the failed activity is dropped, the one below is resumed
                // again, and the exception goes on to whoever ran the start.
                throw;
            }

            if (previous != null && Stack.Contains(previous) && previous.State == ActivityState.Paused)
            {
                // A no-history activity is finished as soon as another one covers it.
                previous.IsFinishing |= previous.LaunchedWithNoHistory;
                Stop(previous);
                if (previous.LaunchedWithNoHistory)
                {
                    Teardown(previous);
                }
            }

            return activity;
        }

        private static void ExecuteFinish(Activity activity)
        {
            if (!Stack.Contains(activity) || activity.State == ActivityState.Destroyed)
            {
                return;
            }

            var wasTop = activity == Top;
            if (activity.State == ActivityState.Resumed)
            {
                Pause(activity);
            }

            lock (Gate)
            {
                Stack.Remove(activity);
            }

            if (activity.ResultTarget != null && Stack.Contains(activity.ResultTarget))
            {
                // The result reaches the caller before BringToFront restarts it. On Android a
                // stopped caller is restarted and started first, and onActivityResult comes just
                // before its onResume.
                activity.ResultTarget.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            }

            if (wasTop && SystemScreenStack.Count == 0 && Top != null)
            {
                BringToFront(Top);
            }

            if (activity.State == ActivityState.Started || activity.State == ActivityState.Paused)
            {
                Stop(activity);
            }

            Destroy(activity);
        }

        /// <summary>Finishes an activity at once, without bringing another to the front.</summary>
        private static void Teardown(Activity activity)
        {
            activity.IsFinishing = true;
            if (activity.State == ActivityState.Resumed)
            {
                Pause(activity);
            }

            if (activity.State == ActivityState.Started || activity.State == ActivityState.Paused)
            {
                Stop(activity);
            }

            if (activity.State != ActivityState.Destroyed)
            {
                Destroy(activity);
            }

            lock (Gate)
            {
                Stack.Remove(activity);
            }
        }

        private static void OpenSystemScreen(Intent intent)
        {
            WriteLog(LogPriority.Info, "ActivityTaskManager", "START (other app) " + intent);
            lock (Gate)
            {
                SystemIntentLog.Add(intent);
                SystemScreenStack.Add(intent);
            }

            var top = Top;
            if (top != null)
            {
                if (top.State == ActivityState.Resumed)
                {
                    Pause(top);
                }

                top.IsFinishing |= top.LaunchedWithNoHistory;
                if (top.State == ActivityState.Paused)
                {
                    Stop(top);
                }

                if (top.LaunchedWithNoHistory)
                {
                    Teardown(top);
                }
            }
        }

        private static void BringToFront(Activity activity)
        {
            if (activity.State == ActivityState.Stopped)
            {
                Start(activity);
            }

            if (activity.State == ActivityState.Started || activity.State == ActivityState.Paused)
            {
                Resume(activity);
            }
        }

        private static void Create(Activity activity)
        {
            activity.SuperCalled = false;
            // Creation always gets a null saved state, and the Bundle saved in Stop is dropped. No
            // activity is ever recreated here, as Android does after rotation or process death.
            activity.PerformCreate(null);
            // Android throws SuperNotCalledException when a lifecycle override skips the base
            // call. Here the host dispatches the lifecycle callbacks itself and goes on, and
            // Start, Resume, Pause, Stop and Destroy do the same.
            if (!activity.SuperCalled)
            {
                DispatchLifecycle(activity, c => c.OnActivityCreated(activity, null));
            }

            activity.State = ActivityState.Created;
            activity.AfterStateChange(ActivityState.Created);
        }

        private static void Start(Activity activity)
        {
            if (activity.State == ActivityState.Stopped)
            {
                activity.PerformRestart();
            }

            activity.SuperCalled = false;
            activity.PerformStart();
            if (!activity.SuperCalled)
            {
                DispatchLifecycle(activity, c => c.OnActivityStarted(activity));
            }

            activity.State = ActivityState.Started;
            activity.AfterStateChange(ActivityState.Started);
        }

        private static void Resume(Activity activity)
        {
            activity.SuperCalled = false;
            activity.PerformResume();
            if (!activity.SuperCalled)
            {
                DispatchLifecycle(activity, c => c.OnActivityResumed(activity));
            }

            activity.State = ActivityState.Resumed;
            activity.AfterStateChange(ActivityState.Resumed);
            if (activity.OptionsMenu == null)
            {
                try
                {
                    BuildOptionsMenu(activity);
                }
                catch (Exception exception)
                {
                    // An exception from building the menu is only reported as a crash, and the
                    // activity stays resumed. Android would end the process for an exception
                    // thrown on the main thread.
                    ReportCrash(exception);
                }
            }
        }

        private static void Pause(Activity activity)
        {
            activity.AfterStateChange(ActivityState.Paused);
            activity.SuperCalled = false;
            activity.PerformPause();
            if (!activity.SuperCalled)
            {
                DispatchLifecycle(activity, c => c.OnActivityPaused(activity));
            }

            activity.State = ActivityState.Paused;
        }

        private static void Stop(Activity activity)
        {
            activity.AfterStateChange(ActivityState.Stopped);
            activity.SuperCalled = false;
            activity.PerformStop();
            if (!activity.SuperCalled)
            {
                DispatchLifecycle(activity, c => c.OnActivityStopped(activity));
            }

            activity.State = ActivityState.Stopped;
            if (!activity.IsFinishing)
            {
                var state = new Bundle();
                activity.SuperCalled = false;
                // State is saved after onStop whatever SdkInt says. Android does this only for
                // apps targeting API 28 and later; for earlier targets it calls
                // onSaveInstanceState before onStop.
                activity.PerformSaveInstanceState(state);
                if (!activity.SuperCalled)
                {
                    DispatchLifecycle(activity, c => c.OnActivitySaveInstanceState(activity, state));
                }
            }
        }

        private static void Destroy(Activity activity)
        {
            activity.AfterStateChange(ActivityState.Destroyed);
            activity.SuperCalled = false;
            activity.PerformDestroy();
            if (!activity.SuperCalled)
            {
                DispatchLifecycle(activity, c => c.OnActivityDestroyed(activity));
            }

            activity.State = ActivityState.Destroyed;
            List<Dialog> leaked;
            lock (Gate)
            {
                leaked = OpenDialogs.Where(d => d.Context == activity).ToList();
            }

            foreach (var dialog in leaked)
            {
                dialog.Dismiss();
            }
        }

        private static void BuildOptionsMenu(Activity activity)
        {
            var menu = new Android.Views.Menu();
            var show = activity.OnCreateOptionsMenu(menu);
            activity.DispatchCreateOptionsMenu(menu);
            if (show)
            {
                activity.OnPrepareOptionsMenu(menu);
            }

            // A menu OnCreateOptionsMenu declines (false) is not shown.
            activity.OptionsMenu = show ? menu : new Android.Views.Menu();
        }

        // ------------------------------------------------------------------ helpers

        private static IEnumerable<View> ScreenRoots()
        {
            var dialog = OpenDialogs.LastOrDefault();
            if (dialog != null)
            {
                yield return dialog.Window.DecorView;
                yield break;
            }

            var activity = Top;
            if (activity == null || SystemScreenStack.Count > 0)
            {
                yield break;
            }

            foreach (var list in Walk(activity.Window.DecorView).OfType<RecyclerView>().ToList())
            {
                list.LayoutNow();
            }

            yield return activity.Window.DecorView;
            foreach (var item in activity.OptionsMenu?.Items ?? Enumerable.Empty<Android.Views.MenuItem>())
            {
                if (item.ActionView != null && item.IsVisible)
                {
                    yield return item.ActionView;
                }
            }
        }

        public static IEnumerable<View> Walk(View root)
        {
            yield return root;
            if (root is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    foreach (var view in Walk(group.GetChildAt(i)))
                    {
                        yield return view;
                    }
                }
            }
        }

        private static void CheckReachable(View view)
        {
            if (!view.IsShown)
            {
                throw new InvalidOperationException($"{view} is not visible.");
            }

            if (!view.Enabled)
            {
                throw new InvalidOperationException($"{view} is disabled.");
            }

            var dialog = OpenDialogs.LastOrDefault();
            if (dialog != null && view.RootView != dialog.Window.DecorView)
            {
                throw new InvalidOperationException("A dialog is open; answer it first.");
            }

            if (dialog == null && SystemScreenStack.Count > 0)
            {
                throw new InvalidOperationException("Another app's screen is shown; press back first.");
            }
        }

        private static View TouchTarget(View view)
        {
            CheckReachable(view);
            for (var target = view; target != null; target = target.Parent as View)
            {
                if (target.Clickable)
                {
                    if (!target.Enabled)
                    {
                        throw new InvalidOperationException($"{target} is disabled.");
                    }

                    return target;
                }
            }

            throw new InvalidOperationException($"{view} is not clickable.");
        }

        private static Type FindMainActivity()
        {
            return AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        }

        private static IEnumerable<Type> AppTypes()
        {
            var assemblies = new List<Assembly>();
            if (Application != null && Application.GetType() != typeof(Application))
            {
                assemblies.Add(Application.GetType().Assembly);
            }

            if (ResourceIdMap.RegisteredType != null)
            {
                assemblies.Add(ResourceIdMap.RegisteredType.Assembly);
            }

            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a != typeof(AndroidHost).Assembly));
            foreach (var assembly in assemblies.Distinct())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException exception)
                {
                    types = exception.Types.Where(t => t != null).ToArray();
                }

                foreach (var type in types)
                {
                    yield return type;
                }
            }
        }

        private static string ReadManifestPackage()
        {
            var resources = ResourceIdMap.ResourceDirectory;
            var candidates = new[]
            {
                System.IO.Path.Combine(resources, "..", "AndroidManifest.xml"),
                System.IO.Path.Combine(resources, "..", "Properties", "AndroidManifest.xml"),
                System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"),
                System.IO.Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"),
            };
            foreach (var file in candidates.Where(File.Exists))
            {
                try
                {
                    return (string)XDocument.Load(file).Root?.Attribute("package");
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        /// <summary>Writes the screen as text (see DescribeScreen).</summary>
        private static class ScreenDescriber
        {
            public static string Describe()
            {
                var text = new StringBuilder();
                var system = SystemScreenStack.LastOrDefault();
                var activity = Top;
                if (system != null)
                {
                    text.AppendLine("== other app: " + system + "   (back returns to the app)");
                }
                else if (activity == null)
                {
                    text.AppendLine("== no activity (the app shows nothing)");
                }
                else
                {
                    foreach (var list in Walk(activity.Window.DecorView).OfType<RecyclerView>().ToList())
                    {
                        list.LayoutNow();
                    }

                    var actionBar = (activity as AppCompatActivity)?.SupportActionBar;
                    var title = actionBar?.Title ?? activity.Title;
                    text.Append("== ").Append(activity.GetType().Name);
                    if (title != null)
                    {
                        text.Append(" \"").Append(title).Append('"');
                    }

                    if (actionBar?.DisplayHomeAsUp == true)
                    {
                        text.Append("   [up]");
                    }

                    text.AppendLine();
                    var items = activity.OptionsMenu?.Items.Where(i => i.IsVisible).ToList();
                    if (items?.Count > 0)
                    {
                        text.Append("   menu:");
                        foreach (var item in items)
                        {
                            text.Append("  ").Append(ResourceIdMap.GetName(item.ItemId) ?? "?").Append(" \"").Append(item).Append('"');
                            if (item.ActionView != null)
                            {
                                text.Append(' ').Append(RowText(item.ActionView));
                            }
                        }

                        text.AppendLine();
                    }

                    DescribeView(activity.Window.DecorView, 1, text);
                }

                foreach (var dialog in OpenDialogs)
                {
                    var shown = new ShownDialog(dialog);
                    text.Append("== dialog");
                    if (shown.Title != null)
                    {
                        text.Append(" \"").Append(shown.Title).Append('"');
                    }

                    text.AppendLine(shown.IsCancelable ? string.Empty : "   (not cancelable)");
                    if (shown.Message != null)
                    {
                        text.Append("   ").AppendLine(shown.Message);
                    }

                    for (var i = 0; i < shown.Items.Count; i++)
                    {
                        text.Append("   [").Append(i).Append("] ").AppendLine(shown.Items[i]);
                    }

                    if (shown.ContentView != null)
                    {
                        DescribeView(shown.ContentView, 1, text);
                    }

                    if (shown.Buttons.Count > 0)
                    {
                        text.Append("   buttons:");
                        foreach (var button in shown.Buttons)
                        {
                            text.Append("  ").Append(button.Key.ToString().ToLowerInvariant()).Append(" \"").Append(button.Value).Append('"');
                        }

                        text.AppendLine();
                    }
                }

                foreach (var posted in Notifications)
                {
                    text.Append("== notification ").Append(posted.Id).Append(" \"").Append(posted.Title).Append("\"   ").AppendLine(posted.Text);
                }

                var toasts = ToastLog.Skip(toastsShownAtLastDescribe).ToList();
                toastsShownAtLastDescribe = ToastLog.Count;
                foreach (var toast in toasts)
                {
                    text.Append("== toast: ").AppendLine(toast);
                }

                return text.ToString();
            }

            private static void DescribeView(View view, int depth, StringBuilder text)
            {
                if (view.Visibility != ViewStates.Visible)
                {
                    return;
                }

                var indent = new string(' ', depth * 2);
                var name = IdName(view);
                switch (view)
                {
                    case RecyclerView list:
                        text.Append(indent).Append(name ?? "-").Append(" list, ").Append(list.Holders.Count).AppendLine(" rows");
                        for (var i = 0; i < list.Holders.Count; i++)
                        {
                            var row = list.Holders[i].ItemView;
                            if (row.Visibility == ViewStates.Visible)
                            {
                                text.Append(indent).Append("  [").Append(i).Append("] ").AppendLine(RowText(row));
                            }
                        }

                        return;

                    case BottomNavigationView navigation:
                        text.Append(indent).Append(name ?? "-").Append(" tabs:");
                        var menu = (Android.Views.Menu)navigation.Menu;
                        foreach (var item in menu.Items.Where(i => i.IsVisible))
                        {
                            text.Append("  ").Append(ResourceIdMap.GetName(item.ItemId)).Append(" \"").Append(item).Append('"');
                            if (item.ItemId == navigation.SelectedItemId)
                            {
                                text.Append('*');
                            }
                        }

                        text.AppendLine();
                        return;
                }

                // The window's own frames are not part of the app's layout.
                var line = view.Id == Android.Resource.Id.Content || view == view.RootView ? null : Summary(view, name);
                if (line != null)
                {
                    text.Append(indent).AppendLine(line);
                }

                if (view is ViewGroup group && !(view is TextInputLayout))
                {
                    for (var i = 0; i < group.ChildCount; i++)
                    {
                        DescribeView(group.GetChildAt(i), line != null ? depth + 1 : depth, text);
                    }
                }
            }

            /// <summary>One line for a view, or null for a plain container.</summary>
            private static string Summary(View view, string name)
            {
                var line = new StringBuilder();
                line.Append(name ?? "-").Append(' ').Append(view.GetType().Name);
                var content = Content(view);
                if (content == null && view is ViewGroup && name == null && !view.Clickable && !(view is AndroidX.AppCompat.Widget.Toolbar))
                {
                    return null;
                }

                if (view is ViewGroup && name == null && content == null && view.Parent == null)
                {
                    return null;
                }

                if (content != null)
                {
                    line.Append(' ').Append(content);
                }

                if (!view.Enabled)
                {
                    line.Append(" (disabled)");
                }
                else if (view.Clickable && !(view is Button) && !(view is EditText) && !(view is ImageView && view.GetType() != typeof(ImageView)))
                {
                    line.Append(" (tap)");
                }

                return line.ToString();
            }

            private static string Content(View view)
            {
                switch (view)
                {
                    case AndroidX.AppCompat.Widget.Toolbar toolbar:
                        return toolbar.Title == null ? null : Quote(toolbar.Title);
                    case TextInputLayout layout:
                        var edit = layout.EditText;
                        var value = edit == null ? null : FieldText(edit);
                        return (layout.Hint != null ? "hint=" + Quote(layout.Hint) + " " : string.Empty)
                            + (edit != null ? IdName(edit) + "=" + value : string.Empty)
                            + (layout.Error != null ? " error=" + Quote(layout.Error) : string.Empty);
                    case CompoundButton button:
                        var check = button is Chip chip && !chip.Checkable ? string.Empty : (button.Checked ? "[x] " : "[ ] ");
                        return check + Quote(button.Text);
                    case EditText field:
                        return FieldText(field);
                    case TextView label:
                        return label.Text.Length == 0 && !(label is Button) ? null : Quote(label.Text);
                    case ImageView image:
                        return image.ImageResource == 0 ? null : "<" + ResourceIdMap.GetName(image.ImageResource) + ">";
                    case SeekBar seekBar:
                        return seekBar.Progress + "/" + seekBar.Max;
                    case ProgressBar progress:
                        return progress.Indeterminate ? "(busy)" : progress.Progress + "/" + progress.Max;
                    default:
                        return null;
                }
            }

            private static string FieldText(TextView field)
            {
                var value = field.IsPassword ? new string('*', field.Text.Length) : field.Text;
                return Quote(value) + (field.Text.Length == 0 && field.Hint != null ? " hint=" + Quote(field.Hint) : string.Empty);
            }

            /// <summary>A row on one line: its visible texts, images and buttons, with their ids.</summary>
            private static string RowText(View row)
            {
                var parts = new List<string>();
                Collect(row, parts);
                return parts.Count == 0 ? "(empty)" : string.Join("  ", parts);
            }

            private static void Collect(View view, List<string> parts)
            {
                if (view.Visibility != ViewStates.Visible)
                {
                    return;
                }

                if (view is ViewGroup group && !(view is TextInputLayout))
                {
                    if (group.Clickable && IdName(group) != null)
                    {
                        parts.Add(IdName(group) + (group.Enabled ? "(tap)" : "(disabled)"));
                    }

                    for (var i = 0; i < group.ChildCount; i++)
                    {
                        Collect(group.GetChildAt(i), parts);
                    }

                    return;
                }

                var content = Content(view);
                if (content == null)
                {
                    return;
                }

                var name = IdName(view);
                var part = (name == null ? string.Empty : name + "=") + content;
                if (!view.Enabled)
                {
                    part += "(disabled)";
                }

                parts.Add(part);
            }

            private static string Quote(string value) => "\"" + (value ?? string.Empty).Replace("\n", "\\n") + "\"";
        }
    }

    /// <summary>An open dialog as the user sees it, with the user's ways to answer it.</summary>
    public sealed class ShownDialog
    {
        internal ShownDialog(Dialog dialog)
        {
            Dialog = dialog;
        }

        public Dialog Dialog { get; }
        public string Title => Dialog.Alert?.Title ?? Dialog.TitleText;
        public string Message => Dialog.Alert?.Message;
        public IReadOnlyList<string> Items => Dialog.Alert?.Items ?? Array.Empty<string>();
        public bool IsCancelable => Dialog.IsCancelable;

        /// <summary>The dialog's own view: the builder's custom view, or the content of a plain dialog.</summary>
        public View ContentView => Dialog.Alert != null ? Dialog.Alert.View : Dialog.Content;

        /// <summary>The visible buttons and their texts.</summary>
        public IReadOnlyDictionary<DialogButtonType, string> Buttons =>
            Dialog.AlertButtons.Where(b => b.Value.Visibility == ViewStates.Visible)
                .OrderBy(b => -b.Key)
                .ToDictionary(b => (DialogButtonType)b.Key, b => b.Value.Text);

        public Button GetButton(DialogButtonType which) => Dialog.AlertButtons.TryGetValue((int)which, out var button) ? button : null;

        public void Press(DialogButtonType which)
        {
            var button = GetButton(which);
            if (button == null || button.Visibility != ViewStates.Visible)
            {
                throw new InvalidOperationException($"The dialog has no {which} button.");
            }

            AndroidHost.Tap(button);
        }

        /// <summary>Presses a button by kind (positive, negative, neutral) or by its text.</summary>
        public void Press(string buttonKindOrText)
        {
            if (Enum.TryParse<DialogButtonType>(buttonKindOrText, true, out var which) && Enum.IsDefined(typeof(DialogButtonType), which))
            {
                Press(which);
                return;
            }

            var match = Buttons.Where(b => string.Equals(b.Value, buttonKindOrText, StringComparison.OrdinalIgnoreCase)).ToList();
            if (match.Count == 0)
            {
                throw new InvalidOperationException($"The dialog has no button '{buttonKindOrText}'.");
            }

            Press(match[0].Key);
        }

        public void PickItem(int index)
        {
            if (index < 0 || index >= Dialog.AlertItems.Count)
            {
                throw new InvalidOperationException($"The dialog has {Dialog.AlertItems.Count} items.");
            }

            AndroidHost.Tap(Dialog.AlertItems[index]);
        }

        public void Cancel() => AndroidHost.Invoke(() => Dialog.Cancel());
    }

    /// <summary>A notification the app posted.</summary>
    public sealed class PostedNotification
    {
        internal PostedNotification(int id, Notification notification)
        {
            Id = id;
            Notification = notification;
        }

        public int Id { get; }
        public string Title => Notification.Title;
        public string Text => Notification.Text;
        public string ChannelId => Notification.ChannelId;
        public Intent ContentIntent => Notification.ContentIntent?.Intent;

        internal Notification Notification { get; }
    }
}

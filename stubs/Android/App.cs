// Stand-in for Android's Android.App namespace (Mono.Android), which can't run here: activities,
// the application, dialogs, notifications and pending intents are plain objects whose lifecycle
// and delivery AndroidHost drives in place of the Android system.
using System;
using System.Reflection;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2,
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1,
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x02000000,
        Immutable = 0x04000000,
        UpdateCurrent = 0x08000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
        OneShot = 0x40000000,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool AlwaysRetainTaskState { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool ExcludeFromRecents { get; set; }
        public bool Exported { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public string Name { get; set; }
        public bool NoHistory { get; set; }
        public Type ParentActivity { get; set; }
        public bool ResizeableActivity { get; set; }
        public string RoundIcon { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool AllowBackup { get; set; }
        public bool Debuggable { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool UsesCleartextTraffic { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataHost { get; set; }
        public string DataMimeType { get; set; }
        public string DataScheme { get; set; }
        public int Priority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Resource { get; set; }
        public string Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class UsesLibraryAttribute : Attribute
    {
        public UsesLibraryAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool Required { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class UsesPermissionAttribute : Attribute
    {
        public UsesPermissionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Application : ContextWrapper
    {
        public Application()
        {
        }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The application's context.</summary>
        public static Context Context => AndroidHost.Application;

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            AndroidHost.LifecycleCallbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            AndroidHost.LifecycleCallbacks.Remove(callback);
        }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Service : ContextWrapper
    {
        public Service()
        {
        }

        protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    internal enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }

    /// <summary>
    /// An activity whose lifecycle AndroidHost drives. The base lifecycle methods report to the
    /// application's IActivityLifecycleCallbacks, as Android's do when the app calls base.
    /// </summary>
    public class Activity : ContextWrapper
    {
        private MenuInflater menuInflater;

        public Activity()
        {
            var decor = new FrameLayout(this) { Width = AndroidHost.DisplayMetrics.WidthPixels, Height = AndroidHost.DisplayMetrics.HeightPixels };
            ContentFrame = new FrameLayout(this) { Id = Android.Resource.Id.Content };
            decor.AddView(ContentFrame);
            Window = new Window(decor);
        }

        /// <summary>
        /// The JNI handle and ownership arguments are ignored here, and the activity is built
        /// exactly as by the parameterless constructor; in Xamarin.Android this constructor instead
        /// wraps an existing Java peer object.
        /// </summary>
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : this()
        {
        }

        internal FrameLayout ContentFrame { get; }
        internal ActivityState State { get; set; }
        internal bool SuperCalled { get; set; }
        internal Menu OptionsMenu { get; set; }
        internal Activity ResultTarget { get; set; }
        internal int RequestCode { get; set; } = -1;
        internal Result ResultCode { get; private set; } = Result.Canceled;
        internal Intent ResultData { get; private set; }
        internal bool LaunchedWithNoHistory { get; set; }

        public Intent Intent { get; set; }
        public Application Application => AndroidHost.Application;
        public Window Window { get; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public virtual MenuInflater MenuInflater => menuInflater ??= new MenuInflater(this);
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => State == ActivityState.Destroyed;
        public string Title { get; set; }

        public virtual void SetContentView(int layoutResID)
        {
            ContentFrame.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, ContentFrame, true);
        }

        public virtual void SetContentView(View view)
        {
            ContentFrame.RemoveAllViews();
            ContentFrame.AddView(view, new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        /// <summary>Runs the action at once on the UI thread, otherwise posts it to the main looper.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                Looper.MainLooper.Post(action);
            }
        }

        public void RunOnUiThread(Java.Lang.IRunnable action) => RunOnUiThread(action.Run);

        public override void StartActivity(Intent intent)
        {
            AndroidHost.StartActivity(this, intent, -1);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            AndroidHost.StartActivity(this, intent, requestCode);
        }

        public virtual void Finish()
        {
            AndroidHost.FinishActivity(this);
        }

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void InvalidateOptionsMenu()
        {
            AndroidHost.InvalidateOptionsMenu(this);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            AndroidHost.RequestPermissions(this, permissions, requestCode);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            SuperCalled = true;
            AndroidHost.DispatchLifecycle(this, c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnStart()
        {
            SuperCalled = true;
            AndroidHost.DispatchLifecycle(this, c => c.OnActivityStarted(this));
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            SuperCalled = true;
            AndroidHost.DispatchLifecycle(this, c => c.OnActivityResumed(this));
        }

        protected virtual void OnPause()
        {
            SuperCalled = true;
            AndroidHost.DispatchLifecycle(this, c => c.OnActivityPaused(this));
        }

        protected virtual void OnStop()
        {
            SuperCalled = true;
            AndroidHost.DispatchLifecycle(this, c => c.OnActivityStopped(this));
        }

        protected virtual void OnDestroy()
        {
            SuperCalled = true;
            AndroidHost.DispatchLifecycle(this, c => c.OnActivityDestroyed(this));
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
            SuperCalled = true;
            AndroidHost.DispatchLifecycle(this, c => c.OnActivitySaveInstanceState(this, outState));
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        // The host calls the protected lifecycle methods through these.
        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformSaveInstanceState(Bundle outState) => OnSaveInstanceState(outState);
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        /// <summary>Fragment state follows the activity's; FragmentActivity overrides these.</summary>
        internal virtual void AfterStateChange(ActivityState state)
        {
        }

        internal virtual bool DispatchBackToFragments() => false;

        internal virtual void DispatchCreateOptionsMenu(IMenu menu)
        {
        }

        internal virtual bool DispatchOptionsItemSelected(IMenuItem item) => false;

        public override string ToString() => GetType().Name;
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private readonly FrameLayout decor;
        private IDialogInterfaceOnShowListener showListener;
        private IDialogInterfaceOnDismissListener dismissListener;
        private IDialogInterfaceOnCancelListener cancelListener;
        private bool created;
        private bool added;
        private bool hidden;

        public Dialog(Context context)
        {
            Context = context;
            decor = new FrameLayout(context);
            Window = new Window(decor);
        }

        protected Dialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler ShowEvent;
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing => added && !hidden;

        internal string TitleText { get; private set; }
        internal bool IsCancelable { get; private set; } = true;
        internal View Content => decor.GetChildAt(0);

        /// <summary>Set for AlertDialogs: what the builder was given, and the views built from it.</summary>
        internal AlertParams Alert { get; set; }
        internal Dictionary<int, Button> AlertButtons { get; } = new Dictionary<int, Button>();
        internal List<TextView> AlertItems { get; } = new List<TextView>();

        /// <summary>Called once the dialog is dismissed, whoever dismissed it (DialogFragment).</summary>
        internal Action Dismissed { get; set; }

        public virtual void SetTitle(string title) => TitleText = title;

        public void SetContentView(View view)
        {
            decor.RemoveAllViews();
            decor.AddView(view);
        }

        public void SetContentView(int layoutResID)
        {
            decor.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, decor, true);
        }

        public T FindViewById<T>(int id) where T : View => decor.FindViewById<T>(id);

        public void SetCancelable(bool flag) => IsCancelable = flag;

        /// <summary>
        /// Ignored in this stub, so the flag has no effect; on Android it decides whether a touch
        /// outside the dialog's window cancels the dialog.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public void SetOnShowListener(IDialogInterfaceOnShowListener listener) => showListener = listener;
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;

        public virtual void Show()
        {
            if (added)
            {
                if (hidden)
                {
                    hidden = false;
                    AndroidHost.DialogShown(this);
                }

                return;
            }

            EnsureCreated();
            added = true;
            hidden = false;
            AndroidHost.DialogShown(this);
            showListener?.OnShow(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Hide()
        {
            if (added)
            {
                hidden = true;
                AndroidHost.DialogHidden(this);
            }
        }

        public virtual void Dismiss()
        {
            if (!added)
            {
                return;
            }

            added = false;
            hidden = false;
            AndroidHost.DialogHidden(this);
            dismissListener?.OnDismiss(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
            Dismissed?.Invoke();
        }

        public virtual void Cancel()
        {
            cancelListener?.OnCancel(this);
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        internal void EnsureCreated()
        {
            if (created)
            {
                return;
            }

            created = true;
            if (Alert != null)
            {
                AlertController.Build(this, Alert, decor);
            }

            OnCreate(null);
        }
    }

    /// <summary>What an AlertDialog builder was given.</summary>
    internal sealed class AlertParams
    {
        public string Title;
        public string Message;
        /// <summary>
        /// The builder stores the icon id, but AlertController.Build adds no view for it, so no
        /// icon appears; Android's alert dialog shows this icon beside the title.
        /// </summary>
        public int IconId;
        public View View;
        public string[] Items;
        public EventHandler<DialogClickEventArgs> ItemsHandler;
        public bool Cancelable = true;
        public readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons =
            new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
    }

    /// <summary>Builds an alert dialog's views: title, message, custom view, items and buttons.</summary>
    internal static class AlertController
    {
        public static void Build(Dialog dialog, AlertParams p, FrameLayout decor)
        {
            var context = dialog.Context;
            dialog.SetTitle(p.Title);
            dialog.SetCancelable(p.Cancelable);
            var root = new LinearLayout(context) { Orientation = Orientation.Vertical };
            if (p.Title != null)
            {
                root.AddView(new TextView(context) { Id = Android.Resource.Id.Title, Text = p.Title });
            }

            if (p.Message != null)
            {
                root.AddView(new TextView(context) { Id = Android.Resource.Id.Message, Text = p.Message });
            }

            if (p.View != null)
            {
                root.AddView(p.View);
            }

            if (p.Items != null)
            {
                for (var i = 0; i < p.Items.Length; i++)
                {
                    var which = i;
                    var item = new TextView(context) { Id = Android.Resource.Id.Text1, Text = p.Items[i] };
                    item.SetOnClickListener(new ClickHandler(() =>
                    {
                        p.ItemsHandler?.Invoke(dialog, new DialogClickEventArgs(which));
                        dialog.Dismiss();
                    }));
                    dialog.AlertItems.Add(item);
                    root.AddView(item);
                }
            }

            var bar = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            foreach (var (which, id) in new[] { (-3, Android.Resource.Id.Button3), (-2, Android.Resource.Id.Button2), (-1, Android.Resource.Id.Button1) })
            {
                var button = new Button(context) { Id = id, Visibility = ViewStates.Gone };
                if (p.Buttons.TryGetValue(which, out var spec))
                {
                    button.Text = spec.Text;
                    button.Visibility = ViewStates.Visible;
                    button.SetOnClickListener(new ClickHandler(() =>
                    {
                        spec.Handler?.Invoke(dialog, new DialogClickEventArgs(which));
                        dialog.Dismiss();
                    }));
                }

                dialog.AlertButtons[which] = button;
                bar.AddView(button);
            }

            root.AddView(bar);
            decor.RemoveAllViews();
            decor.AddView(root);
        }

        private sealed class ClickHandler : Java.Lang.Object, View.IOnClickListener
        {
            private readonly Action action;

            public ClickHandler(Action action)
            {
                this.action = action;
            }

            public void OnClick(View v) => action();
        }
    }

    /// <summary>
    /// The alert dialog of Android and of AndroidX alike; TDialog is the one its builder makes.
    /// </summary>
    public class AlertDialogBase<TDialog> : Dialog where TDialog : AlertDialogBase<TDialog>
    {
        protected AlertDialogBase(Context context) : base(context)
        {
            Alert = new AlertParams();
        }

        private protected AlertDialogBase(Context context, AlertParams p) : base(context)
        {
            Alert = p;
        }

        /// <summary>
        /// EnsureCreated builds the alert's views on the first call, so a button is returned even
        /// before Show. On Android, getButton gives null until the dialog has been created, which
        /// normally happens when it is first shown. A button the builder never set is still
        /// returned here, marked Gone.
        /// </summary>
        public Button GetButton(int whichButton)
        {
            EnsureCreated();
            return AlertButtons.TryGetValue(whichButton, out var button) ? button : null;
        }

        public override void SetTitle(string title)
        {
            base.SetTitle(title);
            Alert.Title = title;
        }

        public void SetMessage(string message) => Alert.Message = message;

        public void SetView(View view) => Alert.View = view;

        public class Builder : Java.Lang.Object
        {
            private readonly AlertParams p = new AlertParams();

            public Builder(Context context)
            {
                Context = context;
            }

            public Context Context { get; }

            public Builder SetTitle(string title)
            {
                p.Title = title;
                return this;
            }

            public Builder SetTitle(int titleId) => SetTitle(Context.GetString(titleId));

            public Builder SetMessage(string message)
            {
                p.Message = message;
                return this;
            }

            public Builder SetMessage(int messageId) => SetMessage(Context.GetString(messageId));

            public Builder SetIcon(int iconId)
            {
                p.IconId = iconId;
                return this;
            }

            public Builder SetView(View view)
            {
                p.View = view;
                return this;
            }

            public Builder SetView(int layoutResId) => SetView(LayoutInflater.From(Context).Inflate(layoutResId, null));

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                p.Buttons[(int)DialogButtonType.Positive] = (text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                p.Buttons[(int)DialogButtonType.Negative] = (text, handler);
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                p.Buttons[(int)DialogButtonType.Neutral] = (text, handler);
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                p.Items = items;
                p.ItemsHandler = handler;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                p.Cancelable = cancelable;
                return this;
            }

            public TDialog Create() => (TDialog)Activator.CreateInstance(typeof(TDialog), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { Context, p }, null);

            public TDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    public class AlertDialog : AlertDialogBase<AlertDialog>
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        internal AlertDialog(Context context, AlertParams p) : base(context, p)
        {
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        private readonly Context context;
        private readonly Intent intent;
        private readonly bool broadcast;

        private PendingIntent(Context context, Intent intent, bool broadcast)
        {
            this.context = context;
            this.intent = intent;
            this.broadcast = broadcast;
        }

        /// <summary>
        /// The requestCode and flags are ignored, and every call returns a new PendingIntent
        /// holding a copy of the intent. On Android, a matching existing PendingIntent is reused,
        /// and UpdateCurrent, CancelCurrent, NoCreate and OneShot change the result; for example,
        /// NoCreate gives null when no match exists. GetBroadcast below ignores them in the same
        /// way.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, new Intent(intent), false);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, new Intent(intent), true);
        }

        internal Intent Intent => intent;

        public void Send() => Send(null);

        /// <summary>Sends the intent, with extras filled in by the sender (as the system does).</summary>
        internal void Send(Action<Intent> fillIn)
        {
            var sent = new Intent(intent);
            fillIn?.Invoke(sent);
            if (broadcast)
            {
                context.SendBroadcast(sent);
            }
            else
            {
                sent.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(sent);
            }
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal Notification()
        {
        }

        internal string Title { get; set; }
        internal string Text { get; set; }
        internal string ChannelId { get; set; }
        internal int SmallIcon { get; set; }
        internal bool AutoCancel { get; set; }
        internal PendingIntent ContentIntent { get; set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; set; }
        public string Description { get; set; }
        public NotificationImportance Importance { get; set; }

        /// <summary>
        /// This method and the three setters after it have empty bodies, so lights, vibration,
        /// badge and vibration pattern are never recorded on the channel. Android stores these
        /// settings on the channel and applies them to notifications posted to it.
        /// </summary>
        public void EnableLights(bool lights)
        {
        }

        public void EnableVibration(bool vibration)
        {
        }

        public void SetShowBadge(bool showBadge)
        {
        }

        public void SetVibrationPattern(long[] vibrationPattern)
        {
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager()
        {
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            AndroidHost.NotificationChannels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            AndroidHost.PostNotification(id, notification);
        }

        public void Cancel(int id)
        {
            AndroidHost.CancelNotification(id);
        }
    }
}

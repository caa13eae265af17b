// Stand-in for the Google bindings (Xamarin.Google.Android.Material, Xamarin.Firebase.Messaging,
// Xamarin.Google.Android.Play.Core, Xamarin.GooglePlayServices.Base), which can't run here:
// Material widgets are plain views; Firebase messages come only from the host
// (AndroidHost.DeliverPushMessage); Play services report themselves available and the Play store
// reports no update unless the host says otherwise.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : FrameLayout
    {
        private int selectedItemId;

        public BottomNavigationView(Context context) : base(context)
        {
            Menu = new global::Android.Views.Menu();
        }

        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Menu = new global::Android.Views.Menu();
            var menu = Attr.App(attrs, "menu");
            if (menu != null)
            {
                new MenuInflater(context).Inflate(ResourceFiles.ResolveReference(menu), Menu);
                selectedItemId = Menu.Size() > 0 ? Menu.GetItem(0).ItemId : 0;
            }
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public IMenu Menu { get; }

        /// <summary>Setting it selects that item as a tap would, telling the listener first.</summary>
        public int SelectedItemId
        {
            get => selectedItemId;
            set => SelectItem(value);
        }

        internal bool SelectItem(int itemId)
        {
            var item = Menu.FindItem(itemId);
            if (item == null)
            {
                return false;
            }

            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
            if (args.Handled)
            {
                selectedItemId = itemId;
            }

            return args.Handled;
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }
}

namespace Google.Android.Material.Chip
{
    public class Chip : AppCompatCheckBox
    {
        public Chip(Context context) : base(context)
        {
            Clickable = true;
        }

        public Chip(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
            Checkable = Attr.Bool(Attr.Android(attrs, "checkable"), false);
        }

        public bool Checkable { get; set; }

        internal int ChipIconResource { get; private set; }

        internal override bool TogglesOnClick => Checkable;

        public void SetChipIconResource(int id) => ChipIconResource = id;
    }

    public class ChipGroup : ViewGroup
    {
        public ChipGroup(Context context) : base(context)
        {
        }

        public ChipGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageView
    {
        public FloatingActionButton(Context context) : base(context)
        {
            Clickable = true;
        }

        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
        }

        /// <summary>
        /// Visibility changes at once, without the show and hide animation of the real button.
        /// </summary>
        public void Show() => Visibility = ViewStates.Visible;

        public void Hide() => Visibility = ViewStates.Gone;
    }
}

namespace Google.Android.Material.SwitchMaterial
{
    public class SwitchMaterial : SwitchCompat
    {
        public SwitchMaterial(Context context) : base(context)
        {
        }

        public SwitchMaterial(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context)
        {
        }

        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Hint = ResourceFiles.ResolveText(Attr.Android(attrs, "hint"));
        }

        public string Hint { get; set; }
        /// <summary>
        /// Error is only stored and shown nowhere; setting it does not turn ErrorEnabled on, unlike
        /// Material, where a non-empty error enables the error display.
        /// </summary>
        public string Error { get; set; }
        public bool ErrorEnabled { get; set; }

        public EditText EditText
        {
            get
            {
                for (var i = 0; i < ChildCount; i++)
                {
                    if (GetChildAt(i) is EditText editText)
                    {
                        return editText;
                    }
                }

                return null;
            }
        }
    }

    public class TextInputEditText : AppCompatEditText
    {
        public TextInputEditText(Context context) : base(context)
        {
        }

        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        private readonly Notification notification;

        internal RemoteMessage(IDictionary<string, string> data, Notification notification)
        {
            Data = data ?? new Dictionary<string, string>();
            this.notification = notification;
        }

        public IDictionary<string, string> Data { get; }
        /// <summary>
        /// A fresh random id for each message object, whereas the real id arrives with the message.
        /// </summary>
        public string MessageId { get; } = Guid.NewGuid().ToString("N");

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }
            public string Body { get; }
        }
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        private GoogleApiAvailability()
        {
        }

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always answers Success without looking at the device, whereas the real check reports
        /// missing, outdated or disabled Play services.
        /// </summary>
        public virtual int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
    }
}

namespace Com.Google.Android.Play.Core.Tasks
{
    public interface IOnSuccessListener : global::Android.Runtime.IJavaObject
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener : global::Android.Runtime.IJavaObject
    {
        void OnFailure(Java.Lang.Exception e);
    }

    /// <summary>A Play Core task that has already finished with a result or an exception (the binding's
    /// Task, named PlayTask here so that it does not clash with System.Threading.Tasks.Task).</summary>
    public class PlayTask : Java.Lang.Object
    {
        private readonly Java.Lang.Object result;
        private readonly Java.Lang.Exception exception;

        internal PlayTask(Java.Lang.Object result, Java.Lang.Exception exception)
        {
            this.result = result;
            this.exception = exception;
        }

        /// <summary>
        /// Always complete, so a listener is posted as soon as it is added; a real task can still
        /// be pending.
        /// </summary>
        public bool IsComplete => true;
        public bool IsSuccessful => exception == null;

        public PlayTask AddOnSuccessListener(IOnSuccessListener listener)
        {
            if (exception == null)
            {
                AndroidHost.Post(() => listener.OnSuccess(result));
            }

            return this;
        }

        public PlayTask AddOnFailureListener(IOnFailureListener listener)
        {
            if (exception != null)
            {
                AndroidHost.Post(() => listener.OnFailure(exception));
            }

            return this;
        }
    }
}

namespace Com.Google.Android.Play.Core.Install.Model
{
    public sealed class UpdateAvailability
    {
        public const int Unknown = 0;
        public const int UpdateNotAvailable = 1;
        public const int UpdateAvailable = 2;
        public const int DeveloperTriggeredUpdateInProgress = 3;
    }

    public sealed class AppUpdateType
    {
        public const int Flexible = 0;
        public const int Immediate = 1;
    }
}

namespace Com.Google.Android.Play.Core.Install
{
    public sealed class InstallState : Java.Lang.Object
    {
        private InstallState()
        {
        }
    }
}

namespace Com.Google.Android.Play.Core.Appupdate
{
    using Com.Google.Android.Play.Core.Install.Model;

    public class AppUpdateInfo : Java.Lang.Object
    {
        private readonly int availability;
        private readonly int versionCode;

        internal AppUpdateInfo(int availability, int versionCode)
        {
            this.availability = availability;
            this.versionCode = versionCode;
        }

        public int UpdateAvailability() => availability;
        public int AvailableVersionCode() => versionCode;
        /// <summary>
        /// The update type passed in is ignored: any type is allowed exactly when an update is
        /// available, whereas the real answer depends on the type asked for.
        /// </summary>
        public bool IsUpdateTypeAllowed(int appUpdateType) => availability == Install.Model.UpdateAvailability.UpdateAvailable;
    }

    public interface IAppUpdateManager : global::Android.Runtime.IJavaObject
    {
        Com.Google.Android.Play.Core.Tasks.PlayTask AppUpdateInfo { get; }
    }

    /// <summary>
    /// The Play store's in-app update check: it answers what UpdateAvailability and
    /// AvailableVersionCode say (by default: no update).
    /// </summary>
    public class AppUpdateManagerFactory : Java.Lang.Object
    {
        public static int Availability { get; set; } = Install.Model.UpdateAvailability.UpdateNotAvailable;
        public static int AvailableVersionCode { get; set; }

        public static IAppUpdateManager Create(Context context) => new Manager();

        private sealed class Manager : Java.Lang.Object, IAppUpdateManager
        {
            public Com.Google.Android.Play.Core.Tasks.PlayTask AppUpdateInfo =>
                new Com.Google.Android.Play.Core.Tasks.PlayTask(new AppUpdateInfo(Availability, AvailableVersionCode), null);
        }
    }
}

// Stand-in for the AndroidX bindings (Xamarin.AndroidX.AppCompat, CardView, ConstraintLayout,
// CoordinatorLayout, Core, Fragment, RecyclerView, SwipeRefreshLayout), which can't run here: fragments follow their
// activity's lifecycle through a plain FragmentManager, and a RecyclerView asks its adapter for
// every row (count, view type, create, bind) whenever the adapter notifies, so the rows exist as
// views for the host to read and tap.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public AppCompatActivity()
        {
        }

        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
            if (toolbar != null && Title != null && toolbar.Title == null)
            {
                toolbar.Title = Title;
            }

            InvalidateOptionsMenu();
        }
    }

    /// <summary>The action bar a toolbar provides once it is the activity's support action bar.</summary>
    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            Toolbar = toolbar;
        }

        internal AndroidX.AppCompat.Widget.Toolbar Toolbar { get; }
        internal bool DisplayHomeAsUp { get; private set; }

        public string Title
        {
            get => Toolbar.Title;
            set => Toolbar.Title = value;
        }

        public string Subtitle
        {
            get => Toolbar.Subtitle;
            set => Toolbar.Subtitle = value;
        }

        public bool IsShowing => Toolbar.Visibility == ViewStates.Visible;

        /// <summary>
        /// Does nothing in this stub, so the home button stays as it was; in AndroidX this enables
        /// or disables the home button in the corner of the action bar.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled)
        {
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUp = showHomeAsUp;

        /// <summary>
        /// The argument is ignored, so the toolbar title stays shown; in AndroidX passing false
        /// hides the title on the action bar.
        /// </summary>
        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
        }

        public void Show() => Toolbar.Visibility = ViewStates.Visible;

        public void Hide() => Toolbar.Visibility = ViewStates.Gone;
    }

    public class AlertDialog : Android.App.AlertDialogBase<AlertDialog>
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        internal AlertDialog(Context context, AlertParams p) : base(context, p)
        {
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Title = Android.Views.ResourceFiles.ResolveText(Android.Views.Attr.App(attrs, "title") ?? Android.Views.Attr.Android(attrs, "title"));
        }

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public int ContentInsetStartWithNavigation { get; set; }

        /// <summary>
        /// Both inset setters do nothing here, and nothing is laid out; the AndroidX toolbar moves
        /// its content by these insets.
        /// </summary>
        public void SetContentInsetsAbsolute(int contentInsetLeft, int contentInsetRight)
        {
        }

        public void SetContentInsetsRelative(int contentInsetStart, int contentInsetEnd)
        {
        }
    }

    public class AppCompatImageButton : ImageView
    {
        public AppCompatImageButton(Context context) : base(context)
        {
            Clickable = true;
        }

        public AppCompatImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
        }
    }

    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context) : base(context)
        {
        }

        public AppCompatEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class AppCompatCheckBox : CheckBox
    {
        public AppCompatCheckBox(Context context) : base(context)
        {
        }

        public AppCompatCheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context)
        {
        }

        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }

        public CardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context)
        {
        }

        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context)
        {
        }

        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                Gravity = GravityParser.Parse(Android.Views.Attr.Android(attrs, "layout_gravity"));
                if (Gravity < 0)
                {
                    Gravity = 0;
                }
            }

            public int Gravity { get; set; }
        }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    /// <summary>Pull to refresh: the host's pull (Pull) shows the indicator and raises Refresh; the app
    /// hides the indicator through Refreshing.</summary>
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context)
        {
        }

        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler Refresh;

        public bool Refreshing { get; set; }

        public void Pull()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace AndroidX.Core.App
{
    public class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            AndroidHost.RequestPermissions(activity, permissions, requestCode);
        }
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetChannelId(string channelId)
            {
                notification.ChannelId = channelId;
                return this;
            }

            /// <summary>
            /// Priority, vibration pattern, defaults and lock-screen visibility are dropped by
            /// these four setters, so the built Notification carries none of them;
            /// NotificationCompat.Builder applies each one to the notification it builds.
            /// </summary>
            public Builder SetPriority(int pri) => this;

            public Builder SetVibrate(long[] pattern) => this;

            public Builder SetDefaults(int defaults) => this;

            public Builder SetVisibility(int visibility) => this;

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Notification Build()
            {
                return new Notification
                {
                    Title = notification.Title,
                    Text = notification.Text,
                    ChannelId = notification.ChannelId,
                    SmallIcon = notification.SmallIcon,
                    AutoCancel = notification.AutoCancel,
                    ContentIntent = notification.ContentIntent,
                };
            }
        }
    }

    public class ShareCompat : Java.Lang.Object
    {
        /// <summary>Builds a send intent; StartChooser hands it to the system's app chooser.</summary>
        public class IntentBuilder : Java.Lang.Object
        {
            private readonly Activity activity;
            private readonly Intent intent = new Intent(Intent.ActionSend);
            private string chooserTitle;

            private IntentBuilder(Activity activity)
            {
                this.activity = activity;
            }

            public static IntentBuilder From(Activity launchingActivity) => new IntentBuilder(launchingActivity);

            public Intent Intent => intent;

            public IntentBuilder SetType(string mimeType)
            {
                intent.Type = mimeType;
                return this;
            }

            public IntentBuilder SetStream(Android.Net.Uri streamUri)
            {
                // The stream extra holds the URI's string, where the AndroidX builder puts the Uri
                // itself as a Parcelable extra; code that reads the extra back as a Uri finds a
                // string here.
                intent.PutExtra(Intent.ExtraStream, streamUri?.ToString());
                return this;
            }

            public IntentBuilder SetEmailTo(string[] addresses)
            {
                intent.PutExtra(Intent.ExtraEmail, addresses);
                return this;
            }

            public IntentBuilder SetSubject(string subject)
            {
                intent.PutExtra(Intent.ExtraSubject, subject);
                return this;
            }

            public IntentBuilder SetText(string text)
            {
                intent.PutExtra(Intent.ExtraText, text);
                return this;
            }

            public IntentBuilder SetChooserTitle(string title)
            {
                chooserTitle = title;
                return this;
            }

            public Intent CreateChooserIntent() => Intent.CreateChooser(intent, chooserTitle);

            public void StartChooser() => activity.StartActivity(CreateChooserIntent());
        }
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>A content URI for a file; the host can turn it back into the path.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var uri = Android.Net.Uri.Parse("content://" + authority + "/files/" + Uri.EscapeDataString(file.Name));
            AndroidHost.SharedFiles[uri.ToString()] = file.AbsolutePath;
            return uri;
        }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        private FragmentManager fragmentManager;

        public FragmentActivity()
        {
        }

        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public FragmentManager SupportFragmentManager => fragmentManager ??= new FragmentManager(this);

        public virtual void OnAttachFragment(Fragment fragment)
        {
        }

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
            {
                base.OnBackPressed();
            }
        }

        internal override void AfterStateChange(ActivityState state) => SupportFragmentManager.MoveToActivityState(state);

        internal override void DispatchCreateOptionsMenu(IMenu menu)
        {
            foreach (var fragment in SupportFragmentManager.Active.Where(f => f.HasOptionsMenu && f.IsAdded))
            {
                fragment.OnCreateOptionsMenu(menu, MenuInflater);
            }
        }

        internal override bool DispatchOptionsItemSelected(IMenuItem item)
        {
            return SupportFragmentManager.Active.Where(f => f.HasOptionsMenu && f.IsAdded).Any(f => f.OnOptionsItemSelected(item));
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public Fragment()
        {
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal int State { get; set; }
        internal int ContainerId { get; set; }

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public View View { get; internal set; }
        public Bundle Arguments { get; set; }
        public string Tag { get; internal set; }
        public int Id => ContainerId;
        public bool IsAdded { get; internal set; }
        public bool IsRemoving { get; internal set; }
        public bool IsResumed => State >= FragmentManager.Resumed;
        public bool IsVisible => IsAdded && View != null && View.IsShown;
        public bool HasOptionsMenu { get; private set; }
        public FragmentManager ParentFragmentManager { get; internal set; }
        public FragmentManager FragmentManager => ParentFragmentManager;
        public Android.Content.Res.Resources Resources => RequireContext().Resources;
        public LayoutInflater LayoutInflater => LayoutInflater.From(RequireContext());

        public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.IllegalStateException($"Fragment {this} not attached to an activity.");
        public Context RequireContext() => RequireActivity();
        public View RequireView() => View ?? throw new Java.Lang.IllegalStateException($"Fragment {this} did not return a View from onCreateView().");
        public string GetString(int resId) => RequireContext().GetString(resId);
        public void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;
        public void StartActivity(Intent intent) => RequireActivity().StartActivity(intent);

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public override string ToString() => GetType().Name + (Tag == null ? string.Empty : "{" + Tag + "}");
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        private bool dismissed;
        private bool viewDestroyed;

        public DialogFragment()
        {
        }

        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Dialog Dialog { get; private set; }
        public bool ShowsDialog { get; set; } = true;
        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(RequireContext());

        public virtual void Show(FragmentManager manager, string tag)
        {
            dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual void Dismiss() => DismissInternal();

        public virtual void DismissAllowingStateLoss() => DismissInternal();

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!viewDestroyed)
            {
                DismissInternal();
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            if (Dialog != null)
            {
                viewDestroyed = false;
                Dialog.Show();
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            Dialog?.Hide();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            if (Dialog != null)
            {
                viewDestroyed = true;
                Dialog.Dismissed = null;
                Dialog.Dismiss();
                if (!dismissed)
                {
                    OnDismiss(Dialog);
                }

                Dialog = null;
            }
        }

        internal void CreateDialog()
        {
            if (!ShowsDialog)
            {
                return;
            }

            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable && Dialog.IsCancelable);
            var dialog = Dialog;
            dialog.CancelEvent += (s, e) => OnCancel(dialog);
            dialog.Dismissed = () => OnDismiss(dialog);
        }

        private void DismissInternal()
        {
            if (dismissed)
            {
                return;
            }

            dismissed = true;
            if (Dialog != null)
            {
                Dialog.Dismissed = null;
                Dialog.Dismiss();
            }

            if (ParentFragmentManager != null && IsAdded)
            {
                ParentFragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
            }
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal const int Initializing = 0;
        internal const int Attached = 1;
        internal const int Created = 2;
        internal const int ViewCreated = 3;
        internal const int Started = 4;
        internal const int Resumed = 5;

        private readonly FragmentActivity activity;
        private readonly List<Fragment> added = new List<Fragment>();
        private readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        private readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        private int hostState;

        internal FragmentManager(FragmentActivity activity)
        {
            this.activity = activity;
        }

        public IList<Fragment> Fragments => added.ToList();

        public int BackStackEntryCount => backStack.Count;

        internal IEnumerable<Fragment> Active => added.ToList();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => added.LastOrDefault(f => f.Tag == tag);

        public Fragment FindFragmentById(int id) => added.LastOrDefault(f => f.ContainerId == id);

        public bool ExecutePendingTransactions()
        {
            var any = false;
            while (pending.Count > 0)
            {
                var transaction = pending[0];
                pending.RemoveAt(0);
                Apply(transaction, false);
                any = true;
            }

            return any;
        }

        public void PopBackStack() => Looper.MainLooper.Post(() => PopBackStackImmediate());

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (backStack.Count == 0)
            {
                return false;
            }

            var last = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            Apply(last, true);
            return true;
        }

        internal void Enqueue(FragmentTransaction transaction, bool now)
        {
            if (now)
            {
                Apply(transaction, false);
                return;
            }

            pending.Add(transaction);
            Looper.MainLooper.Post(() => ExecutePendingTransactions());
        }

        internal void MoveToActivityState(ActivityState state)
        {
            switch (state)
            {
                case ActivityState.Created:
                case ActivityState.Stopped:
                    hostState = ViewCreated;
                    break;
                case ActivityState.Started:
                case ActivityState.Paused:
                    hostState = Started;
                    break;
                case ActivityState.Resumed:
                    hostState = Resumed;
                    break;
                default:
                    hostState = Initializing;
                    break;
            }

            if (hostState >= Started)
            {
                ExecutePendingTransactions();
            }

            foreach (var fragment in added.ToList())
            {
                MoveFragment(fragment, hostState);
            }
        }

        private void Apply(FragmentTransaction transaction, bool reverse)
        {
            if (reverse)
            {
                // Undo what the transaction did, last step first.
                foreach (var (wasAdd, fragment) in Enumerable.Reverse(transaction.Executed).ToList())
                {
                    if (wasAdd)
                    {
                        RemoveFragment(fragment);
                    }
                    else
                    {
                        AddFragment(fragment);
                    }
                }

                return;
            }

            foreach (var op in transaction.Ops)
            {
                if (op.Kind == FragmentTransaction.OpKind.Add)
                {
                    op.Fragment.ContainerId = op.ContainerId;
                    op.Fragment.Tag = op.Tag ?? op.Fragment.Tag;
                    AddFragment(op.Fragment);
                    transaction.Executed.Add((true, op.Fragment));
                }
                else
                {
                    // A Replace removes whatever is in its container when it runs.
                    var removed = op.Fragment != null ? new List<Fragment> { op.Fragment } : added.Where(f => f.ContainerId == op.ContainerId).ToList();
                    foreach (var fragment in removed)
                    {
                        if (added.Contains(fragment))
                        {
                            RemoveFragment(fragment);
                            transaction.Executed.Add((false, fragment));
                        }
                    }
                }
            }

            if (transaction.BackStackName != null)
            {
                backStack.Add(transaction);
            }
        }

        private void AddFragment(Fragment fragment)
        {
            if (added.Contains(fragment))
            {
                return;
            }

            added.Add(fragment);
            fragment.IsAdded = true;
            fragment.IsRemoving = false;
            MoveFragment(fragment, hostState);
        }

        private void RemoveFragment(Fragment fragment)
        {
            if (!added.Remove(fragment))
            {
                return;
            }

            fragment.IsRemoving = true;
            MoveFragment(fragment, Initializing);
            fragment.IsAdded = false;
        }

        private void MoveFragment(Fragment f, int target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case Initializing:
                        f.ParentFragmentManager = this;
                        f.Activity = activity;
                        f.OnAttach(activity);
                        activity.OnAttachFragment(f);
                        break;
                    case Attached:
                        // This manager passes null as savedInstanceState here and in its other
                        // lifecycle calls, so a fragment never gets a saved bundle back from it.
                        // AndroidX hands the saved state to a fragment recreated with its
                        // activity.
                        f.OnCreate(null);
                        break;
                    case Created:
                        CreateView(f);
                        break;
                    case ViewCreated:
                        f.OnStart();
                        break;
                    case Started:
                        f.OnResume();
                        break;
                }

                f.State++;
            }

            while (f.State > target)
            {
                switch (f.State)
                {
                    case Resumed:
                        f.OnPause();
                        break;
                    case Started:
                        f.OnStop();
                        break;
                    case ViewCreated:
                        f.OnDestroyView();
                        if (f.View?.Parent is ViewGroup parent)
                        {
                            parent.RemoveView(f.View);
                        }

                        f.View = null;
                        break;
                    case Created:
                        f.OnDestroy();
                        break;
                    case Attached:
                        f.OnDetach();
                        break;
                }

                f.State--;
            }
        }

        private void CreateView(Fragment f)
        {
            var dialogFragment = f as DialogFragment;
            dialogFragment?.CreateDialog();
            ViewGroup container = null;
            if (f.ContainerId != 0)
            {
                container = activity.FindViewById(f.ContainerId) as ViewGroup
                    ?? throw new Java.Lang.IllegalArgumentException($"No view found for id 0x{f.ContainerId:x} ({Android.Content.Res.ResourceIdMap.GetName(f.ContainerId)}) for fragment {f}");
            }

            var view = f.OnCreateView(LayoutInflater.From(activity), container, null);
            f.View = view;
            if (view != null)
            {
                if (dialogFragment?.Dialog != null)
                {
                    dialogFragment.Dialog.SetContentView(view);
                }
                else if (container != null)
                {
                    container.AddView(view);
                }

                f.OnViewCreated(view, null);
            }

            f.OnActivityCreated(null);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private bool committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        internal enum OpKind
        {
            Add,
            Remove,
        }

        internal List<(OpKind Kind, int ContainerId, Fragment Fragment, string Tag)> Ops { get; } = new List<(OpKind, int, Fragment, string)>();

        internal string BackStackName { get; private set; }

        /// <summary>What running the transaction did (added?, fragment), for popping it off the back stack.</summary>
        internal List<(bool Added, Fragment Fragment)> Executed { get; } = new List<(bool, Fragment)>();

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            Ops.Add((OpKind.Add, containerViewId, fragment, tag));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        /// <summary>Removes the fragments in the container when the transaction runs, then adds this one.</summary>
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            Ops.Add((OpKind.Remove, containerViewId, null, null));
            return Add(containerViewId, fragment, tag);
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            Ops.Add((OpKind.Remove, fragment.ContainerId, fragment, null));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            BackStackName = name ?? string.Empty;
            return this;
        }

        /// <summary>
        /// Ignored here: operations always run one by one in the order they were added.
        /// </summary>
        public FragmentTransaction SetReorderingAllowed(bool reorderingAllowed) => this;

        /// <summary>
        /// Commit always returns 0 in this stub. In AndroidX it returns the back stack entry id
        /// when AddToBackStack was called, and a negative number otherwise. Commit here also never
        /// throws once state has been saved, so it acts just like CommitAllowingStateLoss.
        /// </summary>
        public int Commit() => CommitInternal(false);

        public int CommitAllowingStateLoss() => CommitInternal(false);

        /// <summary>
        /// A transaction with AddToBackStack is accepted here and pushed onto the back stack by
        /// Apply, whereas AndroidX's CommitNow throws IllegalStateException for such a transaction.
        /// </summary>
        public void CommitNow() => CommitInternal(true);

        public void CommitNowAllowingStateLoss() => CommitInternal(true);

        private int CommitInternal(bool now)
        {
            if (committed)
            {
                throw new Java.Lang.IllegalStateException("commit already called");
            }

            committed = true;
            manager.Enqueue(this, now);
            return 0;
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        public const long NoId = -1;

        private readonly List<ViewHolder> holders = new List<ViewHolder>();
        private readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        private readonly List<(char Kind, int Start, int Count, int To)> ops = new List<(char, int, int, int)>();
        private readonly Observer observer;
        private Adapter adapter;
        private LayoutManager layoutManager;
        private bool dataSetChanged;
        private bool layoutScheduled;

        public RecyclerView(Context context) : base(context)
        {
            observer = new Observer(this);
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            observer = new Observer(this);
        }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
            observer = new Observer(this);
        }

        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            observer = new Observer(this);
        }

        /// <summary>The bound rows, in adapter order (after the last layout pass).</summary>
        internal IReadOnlyList<ViewHolder> Holders => holders;

        public virtual void SetAdapter(Adapter adapter)
        {
            this.adapter?.UnregisterAdapterDataObserver(observer);
            this.adapter?.OnDetachedFromRecyclerView(this);
            foreach (var holder in holders.Where(h => h != null))
            {
                Recycle(holder);
            }

            holders.Clear();
            ops.Clear();
            this.adapter = adapter;
            if (adapter != null)
            {
                adapter.RegisterAdapterDataObserver(observer);
                adapter.OnAttachedToRecyclerView(this);
            }

            dataSetChanged = true;
            ScheduleLayout();
        }

        public Adapter GetAdapter() => adapter;

        public virtual void SetLayoutManager(LayoutManager layout)
        {
            layoutManager = layout;
            ScheduleLayout();
        }

        public LayoutManager GetLayoutManager() => layoutManager;

        /// <summary>
        /// Decorations are kept in the list but never drawn or asked for item offsets, so no
        /// divider or spacing appears, unlike AndroidX.
        /// </summary>
        public virtual void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);

        /// <summary>
        /// Ignored here, since nothing is measured.
        /// </summary>
        public void SetHasFixedSize(bool hasFixedSize)
        {
        }

        /// <summary>
        /// Both scroll calls do nothing. There is no viewport, and every row is already created and
        /// bound by the layout pass, whereas AndroidX scrolls the position into view and binds rows
        /// as they appear.
        /// </summary>
        public virtual void ScrollToPosition(int position)
        {
        }

        public virtual void SmoothScrollToPosition(int position)
        {
        }

        /// <summary>
        /// Runs any pending layout pass first, so a row notified but not yet laid out is found.
        /// Once an adapter and a layout manager are set, every position below ItemCount has a
        /// holder here, while AndroidX returns null for a position that is not laid out on screen.
        /// </summary>
        public ViewHolder FindViewHolderForAdapterPosition(int position)
        {
            LayoutNow();
            return position >= 0 && position < holders.Count ? holders[position] : null;
        }

        public int GetChildAdapterPosition(View child) => holders.FindIndex(h => h?.ItemView == child);

        /// <summary>Runs a pending layout pass now (the host calls this before reading the rows).</summary>
        internal void LayoutNow()
        {
            if (layoutScheduled)
            {
                LayoutPass();
            }
        }

        private void ScheduleLayout()
        {
            if (!layoutScheduled)
            {
                layoutScheduled = true;
                Looper.MainLooper.Post(() =>
                {
                    if (layoutScheduled)
                    {
                        LayoutPass();
                    }
                });
            }
        }

        /// <summary>
        /// Brings the rows up to date with the adapter: applies the notified inserts, removals and
        /// moves to the holders, creates a holder for each new row or changed view type, and binds
        /// every new or changed row.
        /// </summary>
        private void LayoutPass()
        {
            layoutScheduled = false;
            if (adapter == null || layoutManager == null)
            {
                return;
            }

            foreach (var op in ops)
            {
                switch (op.Kind)
                {
                    case 'i':
                        holders.InsertRange(Math.Max(0, Math.Min(op.Start, holders.Count)), Enumerable.Repeat<ViewHolder>(null, op.Count));
                        break;
                    case 'r':
                        for (var i = 0; i < op.Count && op.Start >= 0 && op.Start < holders.Count; i++)
                        {
                            Recycle(holders[op.Start]);
                            holders.RemoveAt(op.Start);
                        }

                        break;
                    case 'c':
                        for (var i = Math.Max(0, op.Start); i < op.Start + op.Count && i < holders.Count; i++)
                        {
                            if (holders[i] != null)
                            {
                                holders[i].NeedsBind = true;
                            }
                        }

                        break;
                    case 'm':
                        if (op.Start >= 0 && op.Start < holders.Count && op.To >= 0 && op.To < holders.Count)
                        {
                            var moved = holders[op.Start];
                            holders.RemoveAt(op.Start);
                            holders.Insert(op.To, moved);
                        }

                        break;
                }
            }

            ops.Clear();
            var count = adapter.ItemCount;
            if (dataSetChanged)
            {
                dataSetChanged = false;
                foreach (var holder in holders.Where(h => h != null))
                {
                    holder.NeedsBind = true;
                }
            }

            while (holders.Count > count)
            {
                Recycle(holders[holders.Count - 1]);
                holders.RemoveAt(holders.Count - 1);
            }

            while (holders.Count < count)
            {
                holders.Add(null);
            }

            // Every position up to ItemCount is created and bound, not only the rows that would
            // fit on screen as in AndroidX.
            for (var position = 0; position < count; position++)
            {
                var viewType = adapter.GetItemViewType(position);
                var holder = holders[position];
                if (holder == null || holder.ItemViewType != viewType)
                {
                    if (holder != null)
                    {
                        Recycle(holder);
                    }

                    // A recycled holder is never handed out again, so each new row or changed view
                    // type gets a fresh holder from OnCreateViewHolder. AndroidX takes one from
                    // its recycled pool when it can.
                    holder = adapter.OnCreateViewHolder(this, viewType);
                    holder.ItemViewType = viewType;
                    holder.NeedsBind = true;
                    holders[position] = holder;
                }

                holder.Position = position;
                if (holder.NeedsBind)
                {
                    holder.NeedsBind = false;
                    holder.ItemId = adapter.HasStableIds ? adapter.GetItemId(position) : NoId;
                    adapter.OnBindViewHolder(holder, position);
                }
            }

            RemoveAllViews();
            foreach (var holder in holders)
            {
                if (holder.ItemView.Parent is ViewGroup other)
                {
                    other.RemoveView(holder.ItemView);
                }

                AddView(holder.ItemView);
            }
        }

        private void Recycle(ViewHolder holder)
        {
            if (holder == null)
            {
                return;
            }

            holder.Position = NoPosition;
            adapter?.OnViewRecycled(holder);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            private readonly List<AdapterDataObserver> observers = new List<AdapterDataObserver>();

            protected Adapter()
            {
            }

            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public abstract int ItemCount { get; }

            /// <summary>
            /// Here the value can be changed while observers are registered, where AndroidX throws
            /// IllegalStateException. Stable ids only fill ItemId in this stub and play no part in
            /// matching holders to rows.
            /// </summary>
            public bool HasStableIds { get; set; }

            public virtual int GetItemViewType(int position) => 0;

            public virtual long GetItemId(int position) => NoId;

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual void OnViewRecycled(ViewHolder holder)
            {
            }

            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView)
            {
            }

            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView)
            {
            }

            public void RegisterAdapterDataObserver(AdapterDataObserver observer)
            {
                if (observers.Contains(observer))
                {
                    throw new Java.Lang.IllegalStateException("Observer " + observer + " is already registered.");
                }

                observers.Add(observer);
            }

            public void UnregisterAdapterDataObserver(AdapterDataObserver observer) => observers.Remove(observer);

            public void NotifyDataSetChanged() => Each(o => o.OnChanged());
            public void NotifyItemChanged(int position) => Each(o => o.OnItemRangeChanged(position, 1));
            public void NotifyItemChanged(int position, Java.Lang.Object payload) => Each(o => o.OnItemRangeChanged(position, 1, payload));
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Each(o => o.OnItemRangeChanged(positionStart, itemCount));
            public void NotifyItemInserted(int position) => Each(o => o.OnItemRangeInserted(position, 1));
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Each(o => o.OnItemRangeInserted(positionStart, itemCount));
            public void NotifyItemRemoved(int position) => Each(o => o.OnItemRangeRemoved(position, 1));
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Each(o => o.OnItemRangeRemoved(positionStart, itemCount));
            public void NotifyItemMoved(int fromPosition, int toPosition) => Each(o => o.OnItemRangeMoved(fromPosition, toPosition, 1));

            private void Each(Action<AdapterDataObserver> action)
            {
                foreach (var observer in observers.ToList())
                {
                    action(observer);
                }
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null");
            }

            public View ItemView { get; }
            public int ItemViewType { get; internal set; }
            public long ItemId { get; internal set; } = NoId;
            /// <summary>
            /// All four positions give the position from the last layout pass, even while
            /// notifications are pending. In AndroidX the adapter positions take pending updates
            /// into account and give NoPosition for a removed row, or after NotifyDataSetChanged
            /// until the next layout.
            /// </summary>
            public int AdapterPosition => Position;
            public int BindingAdapterPosition => Position;
            public int AbsoluteAdapterPosition => Position;
            public int LayoutPosition => Position;

            internal int Position { get; set; } = NoPosition;
            internal bool NeedsBind { get; set; } = true;
        }

        public abstract class AdapterDataObserver : Java.Lang.Object
        {
            protected AdapterDataObserver()
            {
            }

            public virtual void OnChanged()
            {
            }

            public virtual void OnItemRangeChanged(int positionStart, int itemCount)
            {
            }

            public virtual void OnItemRangeChanged(int positionStart, int itemCount, Java.Lang.Object payload)
            {
                OnItemRangeChanged(positionStart, itemCount);
            }

            public virtual void OnItemRangeInserted(int positionStart, int itemCount)
            {
            }

            public virtual void OnItemRangeRemoved(int positionStart, int itemCount)
            {
            }

            public virtual void OnItemRangeMoved(int fromPosition, int toPosition, int itemCount)
            {
            }
        }

        /// <summary>
        /// Empty in this stub: RecyclerView needs a layout manager only as a non-null gate before a
        /// layout pass. No orientation, span count or reverse setting changes which rows are made
        /// or how they are placed.
        /// </summary>
        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
        }

        private sealed class Observer : AdapterDataObserver
        {
            private readonly RecyclerView owner;

            public Observer(RecyclerView owner)
            {
                this.owner = owner;
            }

            public override void OnChanged()
            {
                owner.dataSetChanged = true;
                owner.ops.Clear();
                owner.ScheduleLayout();
            }

            public override void OnItemRangeChanged(int positionStart, int itemCount) => Add('c', positionStart, itemCount, 0);
            public override void OnItemRangeInserted(int positionStart, int itemCount) => Add('i', positionStart, itemCount, 0);
            public override void OnItemRangeRemoved(int positionStart, int itemCount) => Add('r', positionStart, itemCount, 0);
            public override void OnItemRangeMoved(int fromPosition, int toPosition, int itemCount) => Add('m', fromPosition, itemCount, toPosition);

            private void Add(char kind, int start, int count, int to)
            {
                owner.ops.Add((kind, start, count, to));
                owner.ScheduleLayout();
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false)
        {
        }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public int Orientation { get; set; }
        public bool ReverseLayout { get; set; }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            SpanCount = spanCount;
        }

        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
            SpanCount = spanCount;
        }

        public int SpanCount { get; set; }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public DividerItemDecoration(Context context, int orientation)
        {
            Orientation = orientation;
        }

        internal int Orientation { get; }
    }
}

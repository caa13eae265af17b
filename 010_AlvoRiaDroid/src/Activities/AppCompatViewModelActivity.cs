using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AlvoRia.Droid.Extensions.Activity.Toolbar;
using AlvoRia.Droid.Services;
using AlvoRia.Messages;
using AlvoRia.Services.App;
using AlvoRia.Services.Navigation;
using AlvoRia.Services.View;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// An activity that shows a view model of type TViewModel. OnCreate resolves the view model
    /// from the app's container, fills the [Inject] members, configures the view model from the
    /// intent's config extra and prepares it. Resuming, stopping and popping the view model are
    /// left to the navigation (NavigationManager tells the helper of each resumed activity).
    /// A push of a view model starts the activity that shows it (a replacing push then finishes
    /// this activity); a pop finishes this activity.
    /// </summary>
    public class AppCompatViewModelActivity<TViewModel> : AppCompatActivity,
        IViewModelView<TViewModel>, IDataContext, INavigationViewContext, IIntent
        where TViewModel : ViewModel
    {
        /// <summary>
        /// The intent extra with the serialized config of a ViewModel&lt;TConfig&gt;.
        /// </summary>
        public const string ConfigExtra = "ViewModelConfig";

        /// <summary>
        /// The intent extra that names the intent; an activity recreated from the same intent has
        /// the same id.
        /// </summary>
        public const string IntentIdExtra = "IntentId";

        public TViewModel ViewModel { get; private set; }

        public object DataContext
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }

        public string IntentId => Intent.GetStringExtra(IntentIdExtra);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var iocManager = ((IApp)Application).IocManager;
            iocManager.Inject(this);
            ViewModel = iocManager.Resolve<TViewModel>();

            if (Intent.GetStringExtra(IntentIdExtra) == null)
            {
                Intent.PutExtra(IntentIdExtra, Guid.NewGuid().ToString());
            }

            var config = Intent.GetStringExtra(ConfigExtra);
            if (config != null && ViewModel is IConfigurableViewModel configurableViewModel)
            {
                configurableViewModel.Configure(config);
            }

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.Prepare();
        }

        protected override void OnDestroy()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            base.OnDestroy();
        }

        /// <summary>
        /// Changes reach the screen once its views exist; the screen reads the state it starts
        /// with in its OnCreate.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            viewsCreated = true;
        }

        private bool viewsCreated;

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (viewsCreated)
            {
                RunOnUiThread(() => OnViewModelPropertyInvalidatedInMainThread(e.PropertyName));
            }
        }

        /// <summary>
        /// Called on the UI thread for each property the view model reports as changed.
        /// </summary>
        protected virtual void OnViewModelPropertyInvalidatedInMainThread(string propertyName)
        {
        }

        /// <summary>
        /// The up button goes back, as the back key does.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// A push starts the activity of the pushed view model type with its config (and, with
        /// DisposeSource, finishes this activity, whose view model is disposed); a pop with a
        /// view model type brings that view model's activity back to the top, closing those above
        /// it; any other pop finishes this activity.
        /// </summary>
        public INavigationRequestHandler GetNavigationRequestHandler(object message)
        {
            switch (message)
            {
                case PushViewModelMessage pushViewModelMessage:
                    var intent = CreateIntent(this, pushViewModelMessage.ViewModelType);
                    if (pushViewModelMessage.Config is SerializableArg config)
                    {
                        intent.PutExtra(ConfigExtra, config.Serialize());
                    }

                    return new StartActivityNavigationRequestHandler(this, intent, pushViewModelMessage.Settings.HasFlag(PushSettings.DisposeSource));

                case PopViewModelMessage popViewModelMessage when popViewModelMessage.ViewModelType != null:
                    var popIntent = new Intent(this, ViewHelper.GetViewTypeFromViewModelType(typeof(AppCompatViewModelActivity<TViewModel>).Assembly, popViewModelMessage.ViewModelType));
                    popIntent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                    return new StartActivityNavigationRequestHandler(this, popIntent);

                default:
                    return new FinishActivityNavigationRequestHandler(this);
            }
        }

        /// <summary>
        /// The intent that starts the activity of TViewModel.
        /// </summary>
        [CreateIntent]
        public static Intent CreateIntent(Context context)
        {
            return new Intent(context, ViewHelper.GetViewTypeFromViewModelType(typeof(AppCompatViewModelActivity<TViewModel>).Assembly, typeof(TViewModel)));
        }

        /// <summary>
        /// The intent of the activity that shows viewModelType, made by the nearest [CreateIntent]
        /// method of that activity or its base classes.
        /// </summary>
        public static Intent CreateIntent(Context context, Type viewModelType)
        {
            var activityType = ViewHelper.GetViewTypeFromViewModelType(typeof(AppCompatViewModelActivity<TViewModel>).Assembly, viewModelType);
            for (var type = activityType; type != null; type = type.BaseType)
            {
                var createIntent = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.GetCustomAttribute<CreateIntentAttribute>() != null);
                if (createIntent != null)
                {
                    return (Intent)createIntent.Invoke(null, new object[] { context });
                }
            }

            return new Intent(context, activityType);
        }

        protected static void InitializeToolbar(AppCompatActivity activity, string title, bool setHomeButtonEnabled = true, bool setDisplayHomeAsUpEnabled = true)
        {
            InitializeToolbarExtension.InitializeToolbar(activity, title, setHomeButtonEnabled, setDisplayHomeAsUpEnabled);
        }
    }
}

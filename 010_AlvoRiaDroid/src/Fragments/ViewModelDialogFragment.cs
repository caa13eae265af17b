using Android.OS;
using AndroidX.Fragment.App;
using AlvoRia.Services.App;

namespace AlvoRia.Droid.Fragments
{
    /// <summary>
    /// A dialog fragment with a view model of type T, resolved from the app's container when the
    /// fragment is created (so within the product scope open at that time).
    /// </summary>
    public class ViewModelDialogFragment<T> : DialogFragment where T : class
    {
        public T ViewModel { get; private set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel = ((IApp)RequireActivity().Application).IocManager.Resolve<T>();
        }
    }
}

/*
 * Builds a plain alert dialog whose message and button text come from the localizer.
 */
using Android.App;
using Android.OS;
using AndroidX.Fragment.App;
using ValviMex.Localization;
using AlvoRia.Services.App;

namespace AlvoRia.Droid.Fragments
{
    /// <summary>
    /// Explains the network and cloud sync icons of the options menu.
    /// </summary>
    public class SyncHelpDialogFragment : DialogFragment
    {
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // The app object must implement IApp for the container lookup; the texts are looked up
            // by key.
            var localizer = ((IApp)RequireActivity().Application).IocManager.Resolve<ILocalizer>();
            // The empty handler leaves dismissal to the alert dialog's default behaviour.
            return new AlertDialog.Builder(RequireActivity())
                .SetMessage(localizer["SYNC_HELP"])
                .SetPositiveButton(localizer["OK"], (s, e) => { })
                .Create();
        }
    }
}

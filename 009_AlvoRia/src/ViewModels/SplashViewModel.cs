using ValviMex.MessengerHub;
using AlvoRia.Messages;

namespace AlvoRia.ViewModels
{
    /// <summary>
    /// The first screen: once shown it hands over to the sanity check, which it replaces.
    /// </summary>
    public class SplashViewModel : ViewModel
    {
        private readonly IMessengerHub messengerHub;

        public SplashViewModel(IMessengerHub messengerHub)
        {
            this.messengerHub = messengerHub;
        }

        protected override void OnResume()
        {
            messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(SanityCheckViewModel), PushSettings.DisposeSource));
        }
    }
}

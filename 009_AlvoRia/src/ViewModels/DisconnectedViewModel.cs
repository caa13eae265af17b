using ValviMex.Localization;
using ValviMex.MessengerHub;
using AlvoRia.Messages;

namespace AlvoRia.ViewModels
{
    /// <summary>
    /// Shown when the connection to the unit is lost; OK goes back to the root screen.
    /// </summary>
    public class DisconnectedViewModel : ViewModel
    {
        private readonly ILocalizer localizer;
        private readonly IMessengerHub messengerHub;

        public string Message => localizer["CONNECTION_LOST"];
        public string OkText => localizer["OK"];

        public DisconnectedViewModel(ILocalizer localizer, IMessengerHub messengerHub)
        {
            this.localizer = localizer;
            this.messengerHub = messengerHub;
        }

        protected override void OnPrepare()
        {
            Title = localizer["DISCONNECT"];
        }

        public void OnOkClicked()
        {
            messengerHub.PublishAsync(this, new PopViewModelMessage(typeof(RootViewModel)));
        }
    }
}

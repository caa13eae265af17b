using System;
using Plugin.CurrentActivity;
using Firebase.Messaging;
using Microsoft.Extensions.Logging;
using AlvoRia.Services.App;

namespace AlvoRia.Droid.Services
{
    /// <summary>
    /// Base for the messaging services. The constructor fills the [Inject] fields from the app's
    /// IoC container before any callback runs, so CrossCurrentActivity.Current.AppContext must be
    /// the IApp.
    /// </summary>
    public class FirebaseBaseNotificationService : FirebaseMessagingService
    {
        // These are taged with an attribute so that they are injected automagically
        [Inject]
        public IPushNotificationManager firebaseNotificationManager;
        [Inject]
        public ILogger logger;

        public FirebaseBaseNotificationService()
        {
            ((IApp)CrossCurrentActivity.Current.AppContext).IocManager.Inject(this);
        }
    }
}

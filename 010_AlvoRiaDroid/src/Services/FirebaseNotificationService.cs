/*
 * Receives Firebase Cloud Messaging callbacks and turns each message into a local notification
 * through the notification manager, whose field and the logger are filled by the base constructor.
 * Messages with a notification payload use its title and body; others fall back to the data
 * entries.
 */
using System;
using ValviMex.Localization;
using Android.Content;
using Android.App;
using Android.OS;
using AndroidX.Core.App;
using Plugin.CurrentActivity;
using AlvoRia.Droid.Activities;
using Microsoft.Extensions.Logging;
using AlvoRia.Services.App;
using Android.Runtime;
using Firebase.Messaging;
using System.Collections.Generic;
using Android.Util;
using ValviMex.Logging.AppCenter;
using Android.Gms.Common;
using Android.Media;

namespace AlvoRia.Droid.Services
{
    [Preserve(AllMembers = true)]
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseNotificationService : FirebaseBaseNotificationService
    {
        const string TAG = "FirebaseIDService";
        const string KEY_DATA_MESSAGE_TITLE = "title";
        const string KEY_DATA_MESSAGE_BODY = "body";

        public FirebaseNotificationService() : base() { }

        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            try
            {
                RemoteMessage.Notification than = message.GetNotification();

                IDictionary<string, string> data = message.Data;
                // When a notification payload exists the data entries are not consulted, even if
                // its title or body is null; in that case nothing is shown.
                if (than != null)
                {
                    if (than.Title != null && than.Body != null)
                    {
                        firebaseNotificationManager.CreateNotification(than.Title, than.Body);
                    }
                }
                else if (data != null)
                {
                    // Both keys must be present; a data message missing either one shows nothing.
                    if (data.TryGetValue(KEY_DATA_MESSAGE_TITLE, out string title) &&
                        data.TryGetValue(KEY_DATA_MESSAGE_BODY, out string desc))
                    {
                        firebaseNotificationManager.CreateNotification(title, desc);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex);
            }
        }

        // Here the token is only written to the debug log.
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            Log.Debug(TAG, "FCM token: " + token);
        }
    }
}

/*
 * Shows local notifications on the News channel for incoming push messages and creates that
 * channel with localized text. The application context is captured once in the constructor from
 * the current-activity plugin. Play-services availability is exposed separately.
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
using Andr = Android;
using AlvoRia.Droid;
using Android.Gms.Common;

namespace AlvoRia.Droid.Services
{
	[Preserve(AllMembers = true)]

	[DependencyRegistration(typeof(IPushNotificationManager))]
	public class PushNotificationManager : IPushNotificationManager
	{
		private Context context;
		private ILocalizer localizer;
		static readonly string NOTIFICATION_CHANNEL_NEWS_ID = "News";
		static readonly int NOTIFICATION_ID = 1;

		public PushNotificationManager(ILocalizer localizer)
        {
			context = CrossCurrentActivity.Current.AppContext;
			this.localizer = localizer;
		}

		/// <summary>
		/// Tapping the notification starts SplashScreenActivity with the message stored as an extra
		/// keyed by the title. Any exception, including a missing NotificationManager, is swallowed
		/// and nothing is shown.
		/// </summary>
		public void CreateNotification(string title, string message)
		{
			try
			{
				Intent intent = new Intent(context, typeof(AlvoRia.Droid.Activities.SplashScreenActivity));
				intent.AddFlags(ActivityFlags.ClearTop);
				intent.PutExtra(title, message);

				var pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.OneShot);

				var notificationBuilder = new NotificationCompat.Builder(context)
				 .SetSmallIcon(Resource.Drawable.icon)
				 .SetContentTitle(title)
				.SetAutoCancel(true)
				 .SetContentTitle(title)
				 .SetContentText(message)
				 .SetChannelId(NOTIFICATION_CHANNEL_NEWS_ID)
				 .SetPriority((int)NotificationPriority.High)
				 .SetVibrate(new long[0])
				 .SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate))
				 .SetVisibility((int)NotificationVisibility.Public)
				 .SetSmallIcon(Resource.Drawable.icon)
				 .SetContentIntent(pendingIntent);

				var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;


				// On API 26 and above notifications need a channel, so the News channel is
				// registered here too, named after the current title and with high importance.
				if ((int)Build.VERSION.SdkInt >= 26)
				{
					NotificationImportance importance = Andr.App.NotificationImportance.High;
					NotificationChannel notificationChannel = new NotificationChannel(NOTIFICATION_CHANNEL_NEWS_ID, title, importance);
					notificationChannel.EnableLights(true);
					notificationChannel.EnableVibration(true);
					notificationChannel.SetShowBadge(true);
					notificationChannel.Importance = NotificationImportance.High;
					notificationChannel.SetVibrationPattern(new long[] { 100, 200, 300, 400, 500, 400, 300, 200, 400 });


					if (notificationManager != null)
					{
						notificationBuilder.SetChannelId(NOTIFICATION_CHANNEL_NEWS_ID);
						notificationManager.CreateNotificationChannel(notificationChannel);
					}
				}

				// The fixed id 1 means each new notification replaces the one still on screen.
				notificationManager.Notify(NOTIFICATION_ID, notificationBuilder.Build());
			}
			catch
			{

			}
		}

		/// <summary>
		/// Below API 26 channels do not exist, so this returns early; otherwise it registers the
		/// News channel with a localized name and description at default importance.
		/// </summary>
		public void CreateNotificationChannel()
		{
			if ((int)Build.VERSION.SdkInt < 26)
			{
				return;
			}

			var channel = new NotificationChannel(NOTIFICATION_CHANNEL_NEWS_ID, localizer["NOTIFICATION_CHANNEL_NEWS_NAME"], NotificationImportance.Default)
			{
				Description = localizer["NOTIFICATION_CHANNEL_NEWS_DESCRIPTION"],
			};
			var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
			notificationManager.CreateNotificationChannel(channel);
		}

		public bool IsPlayServicesAvailable()
		{
			var result = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(CrossCurrentActivity.Current.AppContext);

			// Any result other than Success, including ones the user could resolve, counts as
			// unavailable.
			return result == ConnectionResult.Success;
		}
	}
}

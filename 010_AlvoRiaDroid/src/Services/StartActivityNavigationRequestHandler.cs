/*
 * A navigation request that starts an activity from an intent and can optionally finish the
 * activity that launched it.
 */
using System;
using Android.Content;
using AlvoRia.Services.Navigation;
using Android.App;

namespace AlvoRia.Droid.Services
{
    public class StartActivityNavigationRequestHandler : INavigationRequestHandler
    {
        Activity activity;
        Intent   intent;
        bool     finishActivity;

        public StartActivityNavigationRequestHandler(Activity activity, Intent intent, bool finishActivity = false)
        {
            this.intent = intent;
            this.activity = activity;
            this.finishActivity = finishActivity;
        }

        public void Execute()
        {
            // A null activity or intent is reported when Execute runs, not when the request is
            // built.
            if(activity == null)
            {
                throw new NullReferenceException("activity cannot be null");
            }

            if (intent == null)
            {
                throw new NullReferenceException("intent cannot be null");
            }

            activity.StartActivity(intent);
            // Finishing after StartActivity removes the launching activity from the back stack, so
            // Back does not return to it.
            if (finishActivity)
            {
                activity.Finish();
            }
        }
    }
}

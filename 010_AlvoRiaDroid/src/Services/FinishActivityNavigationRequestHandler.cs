/*
 * A navigation request that closes a given activity when it is executed.
 */
using System;
using Android.App;
using AlvoRia.Services.Navigation;

namespace AlvoRia.Droid.Services
{
    class FinishActivityNavigationRequestHandler : INavigationRequestHandler
    {
        Activity activity;

        public FinishActivityNavigationRequestHandler(Activity activity)
        {
            this.activity = activity;
        }

        public void Execute()
        {
            // A null activity is reported when Execute runs, not when the request is built.
            if (activity == null)
            {
                throw new NullReferenceException("activity cannot be null");
            }

            activity.Finish();
        }
    }
}

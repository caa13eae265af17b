using System;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// Marks an activity's static Intent CreateIntent(Context): the navigation starts the activity
    /// of a view model with the intent that this method makes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CreateIntentAttribute : Attribute
    {
    }
}

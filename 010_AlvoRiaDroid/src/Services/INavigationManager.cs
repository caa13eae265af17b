namespace AlvoRia.Droid.Services
{
    /// <summary>
    /// The activity lifecycle callbacks that tell the navigation which view context is in front.
    /// </summary>
    public interface INavigationManager : Android.App.Application.IActivityLifecycleCallbacks
    {
    }
}

namespace AlvoRia.Droid.Services
{
    /// <summary>
    /// Shows the network access and cloud sync state as icons in the options menu of the activity
    /// in front.
    /// </summary>
    public interface ICloudSyncMonitor
    {
        void Initialize();

        bool OnCreateOptionsMenu(Android.Views.IMenu menu);
    }

    /// <summary>
    /// An activity that shows the cloud sync indications, and so is redrawn when they change.
    /// </summary>
    public interface ICloudSyncIndicationHolder
    {
    }
}

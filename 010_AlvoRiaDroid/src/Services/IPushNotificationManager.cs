namespace AlvoRia.Droid.Services
{
    /// <summary>
    /// Posts the app's local notifications.
    /// </summary>
    public interface IPushNotificationManager
    {
        void CreateNotification(string title, string message);

        void CreateNotificationChannel();

        bool IsPlayServicesAvailable();
    }
}

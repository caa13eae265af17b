namespace AlvoRia.Droid.Services
{
    /// <summary>
    /// Starts the Android app's own services, beside the core's IServiceStarter.
    /// </summary>
    public interface INativeServiceStarter
    {
        void StartServices();
    }
}

using System.Threading.Tasks;

namespace AlvoRia.Services.AppCenter
{
    /// <summary>
    /// Starts the platform's App Center (analytics and crashes) and turns it on or off.
    /// </summary>
    public interface IAppCenterControl
    {
        void InitializeAppCenter();
        Task SetEnabledAsync(bool enabled);
    }
}

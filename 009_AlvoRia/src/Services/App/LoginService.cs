namespace AlvoRia.Services.App
{
    /// <summary>
    /// Registered by the Bootstrapper; nothing calls it yet.
    /// </summary>
    public interface ILoginService
    {
    }

    public class LoginService : ILoginService
    {
    }
}

/*
 * Declares entering login mode with a password, which returns a LoginResult, and exiting it, which
 * returns a bool.
 */
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.ModeHandler
{
    public interface ILoginModeService
    {
        Task<LoginResult> EnterLoginMode(string password, CancellationToken token);
        Task<bool> ExitLoginMode(CancellationToken token = default);
    }

    /// <summary>
    /// Shared result type, also returned when entering config mode and learn mode.
    /// </summary>
    public enum LoginResult
    {
        SystemBusy,
        Ok,
        PasswordRequired,
        NotReady,
        LoginDisabled
    }
}

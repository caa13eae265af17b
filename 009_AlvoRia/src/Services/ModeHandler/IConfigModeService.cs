/*
 * Declares entering config mode, which returns a LoginResult, and exiting it, which returns a
 * bool.
 */
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.ModeHandler
{
    public interface IConfigModeService
    {
        Task<LoginResult> EnterConfigMode(CancellationToken token);
        Task<bool> ExitConfigMode(CancellationToken token = default);
    }
}

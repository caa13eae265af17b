/*
 * Declares entering learn mode, which returns a LoginResult, and exiting it, which returns a bool.
 * Both calls take an optional token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.ModeHandler
{
    public interface ILearnModeService
    {
        Task<LoginResult> EnterLearnMode(CancellationToken token = default);
        Task<bool> ExitLearnMode(CancellationToken token = default);
    }
}

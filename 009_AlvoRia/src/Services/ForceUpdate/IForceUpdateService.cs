/*
 * Declares an asynchronous call that yields a ForceUpdateServiceResult, a different type from the
 * API's ForceUpdateResult.
 */
using AlvoRia.Models.ForceUpdate;
using System.Threading.Tasks;

namespace AlvoRia.Services.ForceUpdate
{
    public interface IForceUpdateService
    {
        Task<ForceUpdateServiceResult> GetForceUpdateServiceResult();
    }
}

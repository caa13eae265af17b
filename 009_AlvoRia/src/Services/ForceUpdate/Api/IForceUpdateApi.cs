/*
 * Declares the asynchronous fetch that returns force-update attributes as a ForceUpdateResult.
 */
using AlvoRia.Models.ForceUpdate;
using System.Threading.Tasks;

namespace AlvoRia.Services.ForceUpdate.Api
{
    public interface IForceUpdateApi
    {
        Task<ForceUpdateResult> GetForceUpdateAttributes();
    }
}

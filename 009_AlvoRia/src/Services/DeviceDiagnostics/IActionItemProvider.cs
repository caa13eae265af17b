using AlvoRia.Services.DeviceDiagnostics.Items;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceDiagnostics
{
    /// <summary>
    /// The work behind an action row.
    /// </summary>
    public interface IActionItemProvider
    {
        Task PerformAction(CancellationToken cancellationToken);
        Task PerformAction(NetworkItem networkItem, CancellationToken cancellationToken);
    }
}

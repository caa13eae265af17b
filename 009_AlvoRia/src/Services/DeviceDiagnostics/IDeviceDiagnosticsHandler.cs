using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceDiagnostics
{
    /// <summary>
    /// Builds a product's diagnostics items and keeps them updated from the device. The item
    /// events name positions in Items.
    /// </summary>
    public interface IDeviceDiagnosticsHandler
    {
        IReadOnlyList<IDeviceDiagnosticsItem> Items { get; }

        event EventHandler PrepareClearAll;
        event EventHandler<int> ItemDeleted;
        event EventHandler<int> ItemAdded;
        event EventHandler ItemsUpdated;

        void Initialize();
        Task StartAsync(CancellationToken cancellationToken);
        Task StopAsync(CancellationToken cancellationToken);

        /// <summary>
        /// True when the page may close; false when the handler went back a level itself.
        /// </summary>
        bool Pop();
    }
}

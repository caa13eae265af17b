using AlvoRia.Models.AlarmSimulator;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static AlvoRia.Products.CommonSerialDataCommands.SimulateAlarmCommand;

namespace AlvoRia.Services.AlarmSimulator
{
    /// <summary>
    /// Simulates alarms on the connected device and reports its DTMF traffic.
    /// </summary>
    public interface IAlarmSimulatorService
    {
        event EventHandler<DtmfMonitorData> OnDtmfMonitorData;

        IReadOnlyList<Alarm> Alarms { get; }
        bool CanSelectCallingInterface { get; }
        List<CallingInterface> CallingInterfaces { get; }

        /// <summary>
        /// Fills Alarms from the product's alarm types.
        /// </summary>
        void Initialize();
        Task StartAsync();
        Task StopAsync();
        Task AbortAlarmAsync(CancellationToken cancellationToken);
        Task ClearActiveAlarmAsync(CancellationToken cancellationToken);
        Task SimulateAlarmAsync(Alarm alarm, string number, CallingInterface callingInterface, CancellationToken cancellationToken);
    }
}

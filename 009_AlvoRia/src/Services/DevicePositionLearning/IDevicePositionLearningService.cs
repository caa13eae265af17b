/*
 * Declares a learning service with separate start and stop calls for the service and for a learn
 * run, and a wait until a run may begin. Events report each learned floor as an int, cancellation,
 * finish and the reply to a start request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DevicePositionLearning
{
    /// <summary>
    /// Value carried by the Started event.
    /// </summary>
    public enum StartLearnReply
    {
        Ok,
        Wait,
        Failed
    }

    public interface IDevicePositionLearningService
    {
        Task StartService();
        Task StopService();
        Task StartLearnAsync(CancellationToken token);
        Task StopLearnAsync(CancellationToken token);
        Task AwaitReadyToStart(CancellationToken token);

        event EventHandler<int> FloorLearned;
        event EventHandler Cancelled;
        event EventHandler Finished;
        event EventHandler<StartLearnReply> Started;
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceConnection
{
    /// <summary>
    /// Connects to the device of the current product scope and prepares it; Feedback carries
    /// localization keys of the steps.
    /// </summary>
    public interface IDeviceConnectionService
    {
        event EventHandler<string> Feedback;
        event EventHandler<string> ErrorFeedback;

        Task<bool> ConnectAsync(CancellationToken token);

        Task InitializeDeviceAsync(CancellationToken token);

        Task Disconnect();
    }

    /// <summary>
    /// The steps that run once a device is connected; the product's own handler is resolved
    /// through its context.
    /// </summary>
    public interface IDeviceConnectedEventHandler
    {
        event EventHandler<string> TextFeedback;

        Task RunTaskAsync(CancellationToken token);
    }
}

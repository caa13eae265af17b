/*
 * Blocks until the device answers an idle-check command, polling at a fixed delay until it does.
 * IsSupportedByDevice is fixed at construction by whether the config has a command factory; with
 * none, or on a phony connection, WaitTillIdle returns at once. Each wait is bound to both the
 * caller's token and a service-wide token, and Dispose cancels the latter, so pending waits end
 * quietly.
 */
using ValviMex.Logging.AppCenter;
using AlvoRia.ComInterfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceIdleMode
{
    [DependencyRegistration(typeof(IIdleModeService), DependencyRegistrationMethod.HierarchicalLifetimeManager)]
    public class IdleModeService : IIdleModeService, IDisposable
    {
        private IdleDeviceConfig config;
        private IComIf comIf;
        private Microsoft.Extensions.Logging.ILogger logger;
        private CancellationTokenSource serviceCancellationTokenSource;
        private CancellationToken serviceCancellationToken;

        /// <inheritdoc cref="IIdleModeService"/>
        public IdleModeService(
            IComIf comIf,
            IdleDeviceConfig config,
            Microsoft.Extensions.Logging.ILogger logger)
        {
            this.comIf = comIf;
            this.config = config;
            this.logger = logger;
            serviceCancellationTokenSource = new CancellationTokenSource();
            serviceCancellationToken = serviceCancellationTokenSource.Token;
            IsSupportedByDevice = config.CreateIdleCheckCommand != null;
        }

        /// <inheritdoc cref="IIdleModeService"/>
        public bool IsSupportedByDevice { get; private set; }
        /// <inheritdoc cref="IIdleModeService"/>
        public bool IsInitialized { get; private set; }

        /// <inheritdoc cref="IIdleModeService"/>
        public async Task WaitTillIdle(CancellationToken cancellationToken)
        {
            if (comIf.IsPhony)
            {
                return;
            }
            if(!IsSupportedByDevice)
            {
                return;
            }

            try
            {
                // Either the caller or Dispose can stop the loop; the using disposes the linked
                // source on every exit.
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, serviceCancellationToken);
                var token = linkedCts.Token;

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        var command = config.CreateIdleCheckCommand();
                        // A round trip without an exception counts as idle; the response itself is
                        // not inspected.
                        await comIf.SendReceive(command, token);

                        return;
                    }
                    catch (TaskCanceledException)
                    {
                        // A cancelled send means "not idle yet", so wait and retry. If the linked
                        // token is itself cancelled, this delay throws at once and the outer catch
                        // ends the wait without error.
                        await Task.Delay(config.PollDelay, token);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex);

                        throw ex;
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <inheritdoc cref="IDisposable"/>
        public void Dispose()
        {
            // Cancelling before disposing wakes any running WaitTillIdle so it returns instead of
            // polling on.
            serviceCancellationTokenSource.Cancel();
            serviceCancellationTokenSource.Dispose();
        }
    }
}

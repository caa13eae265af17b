/*
 * Runs a background loop that repeatedly sends a device keep-alive command, started and stopped
 * through messenger-hub messages. Start subscribes to start and stop messages. Each start message
 * cancels any running loop, swaps in a fresh CancellationTokenSource, records the sender as owner,
 * and then sends the message's command every Delay milliseconds. A stop message or Stop(object)
 * cancels only when its sender is that owner. The loop publishes Started when it begins and
 * Stopped from its finally block, however it ends.
 */
using Microsoft.Extensions.Logging;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Messages;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.KeepAlivePoll
{
    [DependencyRegistration(typeof(IKeepAlivePollService), DependencyRegistrationMethod.Instance)]
    public class KeepAlive : IKeepAlivePollService, IDisposable
    {
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationToken;
        private ILogger logger;
        private IMessengerHub messengerHub;

        private SubscriptionToken startSubscription;
        private SubscriptionToken stopSubscription;
        /// <summary>
        /// Sender of the start message behind the current loop; Stop(object) compares against it by
        /// reference.
        /// </summary>
        private object owner;

        public KeepAlive(ILogger logger, IMessengerHub messengerHub)
        {
            this.logger = logger;
            this.messengerHub = messengerHub;
            this.cancellationTokenSource = new CancellationTokenSource();
            this.cancellationToken = cancellationTokenSource.Token;
        }

        public void Start()
        {
            startSubscription = messengerHub.Subscribe<KeepAliveStartMessage>((s, m) => Start(s, m));
            stopSubscription = messengerHub.Subscribe<KeepAliveStopMessage>((s, m) => Stop(s));
        }

        public void Stop()
        {
            messengerHub.Unsubscribe<KeepAliveStartMessage>(startSubscription);
            messengerHub.Unsubscribe<KeepAliveStopMessage>(stopSubscription);

            // Passing owner itself always gets past the owner check, so this cancels whatever loop
            // is running.
            Stop(owner);
        }

        private void Start(object sender, KeepAliveStartMessage msg)
        {
            // A disabled or phony start message is ignored and leaves any running loop untouched.
            if (msg.Disabled || msg.ComIf.IsPhony)
            {
                return;
            }

            // The old loop is cancelled before its source is disposed and replaced, so it ends
            // rather than running alongside the new one.
            Stop(owner);

            cancellationTokenSource.Dispose();
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;

            owner = sender;

            Task.Run(async () =>
            {
                try
                {
                    messengerHub.Publish(this, new KeepAliveStatusMessage(KeepAliveStatusMessage.StatusType.Started));

                    while (true)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        var cmd = msg.KeepAliveCommand();
                        await msg.ComIf.SendReceive(cmd, cancellationToken);

                        // A non-Ok exchange throws; the general catch below logs it, and the loop
                        // ends, still publishing Stopped.
                        if (cmd.Response.SendReceiveState != SendReceiveState.Ok)
                        {
                            throw new Exception($"BLE Communication error {cmd.Response.SendReceiveState}");
                        }

                        logger.LogDebug($"{msg.Delay} ms till next keep alive message");
                        // Example: a Delay of 2000 gives one command about every two seconds plus
                        // each exchange's time; cancelling during this wait ends the loop through
                        // the cancellation catches.
                        await Task.Delay(msg.Delay, cancellationToken);
                    }
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                catch(OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex);
                    return; 
                }
                finally
                {
                    messengerHub.Publish(this, new KeepAliveStatusMessage(KeepAliveStatusMessage.StatusType.Stopped));
                }
            }, cancellationToken);
        }

        public void Stop(Object sender)
        {
            if (owner != sender) { return;  }

            cancellationTokenSource.Cancel();
        }

        #region IDisposable Support

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    cancellationTokenSource.Dispose();
                }
                
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}

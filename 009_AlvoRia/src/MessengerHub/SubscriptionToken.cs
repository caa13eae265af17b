/*
 * Holds the removal action that MessengerHub.Subscribe gives it. Dispose runs that action once and
 * then clears it, so a later Dispose or Unsubscribe does nothing.
 */
using System;

namespace ValviMex.MessengerHub
{
    /// <summary>
    /// Disposing the token ends its subscription.
    /// </summary>
    public class SubscriptionToken : IDisposable
    {
        private Action unsubscribe;

        public Type MessageType { get; }

        public SubscriptionToken(Type messageType, Action unsubscribe)
        {
            MessageType = messageType;
            this.unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            unsubscribe?.Invoke();
            unsubscribe = null;
        }
    }
}

/*
 * Keeps a list of subscriptions under a lock, each entry being a token, a message type and a
 * handler wrapped to take object. Publish copies the matching handlers while it holds the lock and
 * runs them after releasing it. A handler may therefore subscribe or unsubscribe without deadlock,
 * and such a change affects only later publishes. Disposing a token removes its entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ValviMex.MessengerHub
{
    public class MessengerHub : IMessengerHub
    {
        private readonly object sync = new object();
        private readonly List<(SubscriptionToken Token, Type MessageType, Action<object, object> Handler)> subscriptions = new List<(SubscriptionToken, Type, Action<object, object>)>();

        public SubscriptionToken Subscribe<TMessage>(Action<object, TMessage> handler)
        {
            SubscriptionToken token = null;
            // The closure reads token when it runs, after this assignment, so removal finds this
            // very entry.
            token = new SubscriptionToken(typeof(TMessage), () => Remove(token));
            lock (sync)
            {
                subscriptions.Add((token, typeof(TMessage), (sender, message) => handler(sender, (TMessage)message)));
            }
            return token;
        }

        public void Unsubscribe<TMessage>(SubscriptionToken token)
        {
            token?.Dispose();
        }

        /// <summary>
        /// Subscribers run on the caller's thread, in the order they subscribed; a subscriber to a
        /// base type or interface receives the message too.
        /// </summary>
        public void Publish<TMessage>(object sender, TMessage message)
        {
            List<Action<object, object>> handlers;
            lock (sync)
            {
                // IsInstanceOfType is false for null, so a null message reaches no subscriber.
                handlers = subscriptions.Where(s => s.MessageType.IsInstanceOfType(message)).Select(s => s.Handler).ToList();
            }
            foreach (var handler in handlers)
            {
                // A handler that throws ends the loop, so later handlers are skipped and the
                // exception reaches the caller, or the task returned by PublishAsync.
                handler(sender, message);
            }
        }

        public Task PublishAsync<TMessage>(object sender, TMessage message)
        {
            return Task.Run(() => Publish(sender, message));
        }

        private void Remove(SubscriptionToken token)
        {
            lock (sync)
            {
                subscriptions.RemoveAll(s => s.Token == token);
            }
        }
    }
}

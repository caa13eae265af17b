using System;
using System.Threading.Tasks;

namespace ValviMex.MessengerHub
{
    /// <summary>
    /// Hands each published message to the subscribers of its type, with the sender.
    /// </summary>
    public interface IMessengerHub
    {
        SubscriptionToken Subscribe<TMessage>(Action<object, TMessage> handler);

        void Unsubscribe<TMessage>(SubscriptionToken token);

        void Publish<TMessage>(object sender, TMessage message);

        Task PublishAsync<TMessage>(object sender, TMessage message);
    }
}

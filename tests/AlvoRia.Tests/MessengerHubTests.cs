/*
 * Checks that the messenger hub delivers a published message, with its sender, to subscribers of
 * that message type. Delivery works through both Publish and PublishAsync and stops once the
 * subscription token is disposed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ValviMex.MessengerHub;
using Xunit;

namespace AlvoRia.Tests
{
    public class MessengerHubTests
    {
        private class Message
        {
            public string Text { get; set; }
        }

        [Fact]
        public async Task Subscriber_ReceivesMessagesOfItsType_UntilItsTokenIsDisposed()
        {
            var hub = new MessengerHub();
            var received = new List<(object Sender, string Text)>();
            var token = hub.Subscribe<Message>((sender, message) => received.Add((sender, message.Text)));
            // This string subscriber would prefix its entries with "string ", and none appear, so
            // publishing a Message does not reach it.
            hub.Subscribe<string>((sender, text) => received.Add((sender, "string " + text)));

            hub.Publish(this, new Message { Text = "first" });
            await hub.PublishAsync(this, new Message { Text = "second" });
            // Disposing the token ends the subscription, so "third" is not received.
            token.Dispose();
            hub.Publish(this, new Message { Text = "third" });

            Assert.Equal(new[] { "first", "second" }, received.ConvertAll(r => r.Text));
            Assert.All(received, r => Assert.Same(this, r.Sender));
        }
    }
}

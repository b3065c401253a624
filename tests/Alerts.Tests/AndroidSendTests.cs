/*
 * Sends notifications through NotificationSDKServer, configured with the fixture's service
 * account, and checks both the events it raises and the messages the fixture records in its outbox
 * file. A registered token must give one success and an outbox line carrying the notification's
 * data fields. An unknown token must give exactly one error, -5410, wrapping the Firebase
 * Unregistered code.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json;
using FirebaseMessagingException = FirebaseAdmin.Messaging.FirebaseMessagingException;
using MessagingErrorCode = FirebaseAdmin.Messaging.MessagingErrorCode;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;
using Xunit;

namespace Alerts.Tests
{
    public class AndroidSendTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture standIn;

        public AndroidSendTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Each call builds a new server, so handlers from earlier tests never see this send.
        /// Because AwaitSendTerminationAndFinish runs before returning, the bags already hold every
        /// event when the caller asserts.
        /// </summary>
        private (ConcurrentBag<(int, string)> Successes, ConcurrentBag<(int, string, NotificationSDKServerException)> Errors) Send(string identifier, Notification notification)
        {
            var credentials = new NotificationSDKServerCredentials();
            credentials.SetAndroidFirebaseServiceAccountJson(standIn.ServiceAccountPath);
            var server = new NotificationSDKServer(credentials);
            var successes = new ConcurrentBag<(int, string)>();
            var errors = new ConcurrentBag<(int, string, NotificationSDKServerException)>();
            server.OnSendNotificationSuccess += (tracking, id) => successes.Add((tracking, id));
            server.OnSendNotificationError += (tracking, id, e) => errors.Add((tracking, id, e));
            server.SendNotification(identifier, notification);
            server.AwaitSendTerminationAndFinish();
            return (successes, errors);
        }

        [Fact]
        public void RegisteredTokenReceivesTheNotification()
        {
            var identifier = TestData.Android(StandInFixture.RegisteredToken);
            var notification = new Notification("Payment", "Approve 12 EUR", "payload-1") { AndroidHeadsUp = true };

            var (successes, errors) = Send(identifier, notification);

            Assert.Empty(errors);
            Assert.Equal((notification.TrackingIdentifier, identifier), Assert.Single(successes));
            // The outbox belongs to the class fixture and is shared by all tests in the class, so
            // the message is found by its payload value and not by position. Single fails if that
            // payload was written zero times or more than once.
            var sent = File.ReadAllLines(standIn.OutboxPath)
                .Select(line => JsonDocument.Parse(line).RootElement)
                .Single(message => message.GetProperty("data").GetProperty("zenmerexPayload").GetString() == "payload-1");
            Assert.Equal(StandInFixture.RegisteredToken, sent.GetProperty("token").GetString());
            var data = sent.GetProperty("data");
            Assert.Equal("Payment", data.GetProperty("title").GetString());
            Assert.Equal("Approve 12 EUR", data.GetProperty("subject").GetString());
            // AndroidHeadsUp = true must reach the device as the string "1" in the data map, not
            // as a JSON boolean.
            Assert.Equal("1", data.GetProperty("headsUp").GetString());
        }

        [Fact]
        public void UnknownTokenEndsInProviderError()
        {
            var identifier = TestData.Android("unknown-registration-token");
            var notification = new Notification("Payment", "Approve 12 EUR", "payload-2");

            var (successes, errors) = Send(identifier, notification);

            Assert.Empty(successes);
            var (tracking, id, error) = Assert.Single(errors);
            // The success list must stay empty and the single error must carry the same tracking
            // and device identifiers that were sent.
            Assert.Equal((notification.TrackingIdentifier, identifier, -5410), (tracking, id, error.ErrorCode));
            Assert.Equal(MessagingErrorCode.Unregistered, Assert.IsType<FirebaseMessagingException>(error.InnerException).MessagingErrorCode);
        }
    }
}

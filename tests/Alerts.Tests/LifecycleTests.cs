/*
 * Checks the server's lifecycle errors. A zero or negative ThreadMaxNumber, ThreadTimeout or
 * ConnectionTimeout makes the constructor throw -5409. Once a server has been finished or
 * disposed, later AwaitSendTerminationAndFinish and SendNotification calls throw -5425.
 */
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;
using Xunit;

namespace Alerts.Tests
{
    public class LifecycleTests
    {
        /// <summary>
        /// Each row makes exactly one setting non-positive and keeps the others at 1, so each of
        /// the three checks is exercised on its own.
        /// </summary>
        [Theory]
        [InlineData(0, 1, 1)]
        [InlineData(1, -1, 1)]
        [InlineData(1, 1, 0)]
        public void NonPositiveSettingIsRejected(int threads, int threadTimeout, int connectionTimeout)
        {
            var settings = new NotificationSDKServerSettings { ThreadMaxNumber = threads, ThreadTimeout = threadTimeout, ConnectionTimeout = connectionTimeout };
            var error = Assert.Throws<NotificationSDKServerException>(() => new NotificationSDKServer(new NotificationSDKServerCredentials(), settings));
            Assert.Equal(-5409, error.ErrorCode);
        }

        [Fact]
        public void TerminatedServerRefusesFurtherCalls()
        {
            var server = new NotificationSDKServer(new NotificationSDKServerCredentials());
            server.AwaitSendTerminationAndFinish();
            server.Dispose();
            Assert.Equal(-5425, Assert.Throws<NotificationSDKServerException>(() => server.AwaitSendTerminationAndFinish()).ErrorCode);
            Assert.Equal(-5425, Assert.Throws<NotificationSDKServerException>(() => server.SendNotification(TestData.Android("fcm-token"), new Notification("t", "s", "c"))).ErrorCode);

            // A second Dispose must not throw. A send after disposal alone, without a prior
            // AwaitSendTerminationAndFinish, must still give -5425.
            var disposed = new NotificationSDKServer(new NotificationSDKServerCredentials());
            disposed.Dispose();
            disposed.Dispose();
            Assert.Equal(-5425, Assert.Throws<NotificationSDKServerException>(() => disposed.SendNotification(TestData.IOS(), new Notification("t", "s", "c"))).ErrorCode);
        }
    }
}

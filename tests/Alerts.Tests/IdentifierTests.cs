/*
 * Checks NotificationSDKServer.GetPlatformName. Identifiers built by TestData resolve to ANDROID
 * or IOS, a lower-cased iOS identifier still resolves, and each malformed identifier throws
 * NotificationSDKServerException with the code listed in BadIdentifiers.
 */
using System.Text;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Constants;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;
using Xunit;

namespace Alerts.Tests
{
    public class IdentifierTests
    {
        private static NotificationSDKServer Server() => new NotificationSDKServer(new NotificationSDKServerCredentials());

        [Fact]
        public void PlatformNameComesFromTheKind()
        {
            var server = Server();
            Assert.Equal(NotificationSDKServerPlatformNames.ANDROID, server.GetPlatformName(TestData.Android("fcm-token")));
            // Lower-casing the identifier must not change the result, so parsing of the iOS
            // identifier ignores letter case.
            Assert.Equal(NotificationSDKServerPlatformNames.IOS, server.GetPlatformName(TestData.IOS().ToLowerInvariant()));
        }

        /// <summary>
        /// Null and empty give -5402, and the short strings "01zz" and "010" give -5401. A changed
        /// leading prefix, a truncated Android identifier and the listed TestData.Identifier field
        /// combinations all give -5403.
        /// </summary>
        public static TheoryData<string, int> BadIdentifiers => new TheoryData<string, int>
        {
            { null, -5402 },
            { "", -5402 },
            { "01zz", -5401 },
            { "010", -5401 },
            { "02" + TestData.Android("fcm-token").Substring(2), -5403 },
            { TestData.Identifier((0, new byte[] { 1 }), (3, new byte[] { 7 })), -5403 },
            { TestData.Android("fcm-token").Substring(0, 20), -5403 },
            { TestData.Identifier((0, new byte[] { 1 }), (1, Encoding.UTF8.GetBytes(TestData.DeviceToken)), (2, new byte[] { 65 })), -5403 },
            { TestData.Identifier((0, new byte[] { 2 }), (2, new byte[] { 65 })), -5403 },
            { TestData.Identifier((0, new byte[] { 3 })), -5403 },
        };

        [Theory]
        [MemberData(nameof(BadIdentifiers))]
        public void BadIdentifierIsRejected(string identifier, int code)
        {
            var error = Assert.Throws<NotificationSDKServerException>(() => Server().GetPlatformName(identifier));
            Assert.Equal(code, error.ErrorCode);
        }
    }
}

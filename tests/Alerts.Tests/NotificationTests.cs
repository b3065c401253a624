using System.Text;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Constants;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;
using Xunit;

namespace Alerts.Tests
{
    public class NotificationTests
    {
        private static readonly NotificationSDKServer Server = new NotificationSDKServer(new NotificationSDKServerCredentials());

        [Fact]
        public void AndroidPayloadLengthCountsDataKeysAndValues()
        {
            var notification = new Notification("Thé", "Sub", "Content");
            // title + Thé + subject + Sub + zenmerexPayload + Content, in UTF-8 bytes
            Assert.Equal(5 + 4 + 7 + 3 + 15 + 7, Server.GetPayloadLength(notification, NotificationSDKServerPlatformNames.ANDROID));
            notification.AndroidHeadsUp = true;
            Assert.Equal(41 + 7 + 1, Server.GetPayloadLength(notification, NotificationSDKServerPlatformNames.ANDROID));
        }

        [Fact]
        public void IOSPayloadLengthIsTheApnsJson()
        {
            var notification = new Notification("Thé", "Sub", "Content") { IOSBadge = 3, IOSMutableContent = true };
            var json = "{\"aps\":{\"alert\":{\"title\":\"Thé\",\"body\":\"Sub\"},\"badge\":3,\"mutable-content\":1},\"zenmerexPayload\":\"Content\"}";
            Assert.Equal(Encoding.UTF8.GetByteCount(json), Server.GetPayloadLength(notification, NotificationSDKServerPlatformNames.IOS));
        }

        public static TheoryData<Notification, NotificationSDKServerPlatformNames, int> BadNotifications => new TheoryData<Notification, NotificationSDKServerPlatformNames, int>
        {
            { null, NotificationSDKServerPlatformNames.ANDROID, -5414 },
            { new Notification(null, "s", "c"), NotificationSDKServerPlatformNames.ANDROID, -5415 },
            { new Notification("two\nlines", "s", "c"), NotificationSDKServerPlatformNames.IOS, -5416 },
            { new Notification("t", null, "c"), NotificationSDKServerPlatformNames.IOS, -5417 },
            { new Notification("t", "s", null), NotificationSDKServerPlatformNames.ANDROID, -5418 },
        };

        [Theory]
        [MemberData(nameof(BadNotifications))]
        public void BadNotificationIsRejected(Notification notification, NotificationSDKServerPlatformNames platform, int code)
        {
            var error = Assert.Throws<NotificationSDKServerException>(() => Server.GetPayloadLength(notification, platform));
            Assert.Equal(code, error.ErrorCode);
        }

        [Fact]
        public void AndroidTitleMayHoldANewline()
        {
            Assert.True(Server.GetPayloadLength(new Notification("two\nlines", "s", "c"), NotificationSDKServerPlatformNames.ANDROID) > 0);
        }
    }
}

/*
 * Platform codes for notification targets, each with a Description text; UNKNOWN is 0.
 */
using System.ComponentModel;

namespace TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Constants
{
    public enum NotificationSDKServerPlatformNames
    {
        [Description("Unknown")]
        UNKNOWN = 0,

        [Description("Android")]
        ANDROID = 1,

        [Description("iOS")]
        IOS = 2,
    }
}

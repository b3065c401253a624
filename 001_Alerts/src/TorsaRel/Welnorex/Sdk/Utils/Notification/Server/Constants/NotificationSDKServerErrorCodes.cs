/*
 * Fixed negative error codes for the notification server, all in the -5400 range. Each name
 * describes the failure it reports.
 */
namespace TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Constants
{
    /// <summary>
    /// Codes are not contiguous: -5407, -5408, -5412, -5413, -5419, -5420, -5423 and -5424 have no
    /// constant here.
    /// </summary>
    public class NotificationSDKServerErrorCodes
    {

        public const int INTERNAL_ERROR = -5400;

        /// <summary>
        /// The next three codes cover the identifier: wrong format, null and invalid.
        /// </summary>
        public const int ZENMEREX_NOTIFICATION_IDENTIFIER_INCORRECT_FORMAT = -5401;

        public const int ZENMEREX_NOTIFICATION_IDENTIFIER_NULL = -5402;

        public const int ZENMEREX_NOTIFICATION_IDENTIFIER_INVALID = -5403;

        /// <summary>
        /// Credential codes: null credentials, then separate codes for Android and iOS.
        /// </summary>
        public const int CREDENTIALS_NULL = -5404;

        public const int CREDENTIALS_ANDROID_INVALID = -5405;

        public const int CREDENTIALS_IOS_INVALID = -5406;

        public const int SETTINGS_INVALID = -5409;

        public const int NOTIFICATION_PROVIDER_ANDROID_ERROR = -5410;

        public const int NOTIFICATION_PROVIDER_IOS_ERROR = -5411;

        /// <summary>
        /// Notification content codes: null parts, an iOS title character check, and per-platform
        /// data length limits.
        /// </summary>
        public const int NOTIFICATION_NULL = -5414;

        public const int NOTIFICATION_TITLE_NULL = -5415;

        public const int NOTIFICATION_IOS_TITLE_CHARACTER_INVALID = -5416;

        public const int NOTIFICATION_SUBJECT_NULL = -5417;

        public const int NOTIFICATION_CONTENT_NULL = -5418;

        public const int NOTIFICATION_ANDROID_DATA_TOO_LONG = -5421;

        public const int NOTIFICATION_IOS_DATA_TOO_LONG = -5422;

        /// <summary>
        /// Reported when a call is made on an instance that has already been terminated.
        /// </summary>
        public const int CALL_ON_TERMINATED_INSTANCE = -5425;
    }
}

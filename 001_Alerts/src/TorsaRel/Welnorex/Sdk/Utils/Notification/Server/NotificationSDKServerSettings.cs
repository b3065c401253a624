/*
 * Holds three tunable limits, starting at 20 threads, a thread timeout of 60000 and a connection
 * timeout of 20000; the setters accept any value without range checks.
 */
namespace TorsaRel.Welnorex.Sdk.Utils.Notification.Server
{
    public class NotificationSDKServerSettings
    {
        public const int DEFAULT_THREAD_MAX_NUMBER = 20;
        public const int DEFAULT_THREAD_TIMEOUT = 60000;
        public const int DEFAULT_CONNECTION_TIMEOUT = 20000;
        
        public int ThreadMaxNumber { get; set; }
        public int ThreadTimeout { get; set; }
        public int ConnectionTimeout { get; set; }

        public NotificationSDKServerSettings()
        {
            ThreadMaxNumber = DEFAULT_THREAD_MAX_NUMBER;
            ThreadTimeout = DEFAULT_THREAD_TIMEOUT;
            ConnectionTimeout = DEFAULT_CONNECTION_TIMEOUT;
        }
    }
}

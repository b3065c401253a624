/*
 * Parsed reply body from a send, filled through JsonHelper's camel-case settings. Its properties
 * map to the JSON names "reason" and "timestamp".
 */
using Newtonsoft.Json;

namespace Alerts
{
    internal class ResponseBody
    {
        private ErrorCode reason;

        /// <summary>
        /// Nullable, so a reply without a timestamp leaves it null rather than zero.
        /// </summary>
        private long? timestamp;

        public ErrorCode Reason
        {
            get
            {
                return reason;
            }

            set
            {
                reason = value;
            }
        }

        public long? Timestamp
        {
            get
            {
                return timestamp;
            }

            set
            {
                timestamp = value;
            }
        }
    }

}

using Newtonsoft.Json;

namespace Alerts
{
    internal class ResponseBody
    {
        private ErrorCode details;

        private long? timestamp;

        public ErrorCode Details
        {
            get
            {
                return details;
            }

            set
            {
                details = value;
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

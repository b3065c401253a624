/*
 * Outcome of one send: whether the HTTP status was a success code, and the parsed reply body.
 */
namespace Alerts
{
    internal class SendResult
    {
        private bool isSuccess;

        private ResponseBody body;

        internal bool IsSuccess
        {
            get
            {
                return isSuccess;
            }

            set
            {
                isSuccess = value;
            }
        }

        /// <summary>
        /// Filled by deserializing the reply text, so its fields are only as complete as the JSON
        /// that came back.
        /// </summary>
        internal ResponseBody Body
        {
            get
            {
                return body;
            }

            set
            {
                body = value;
            }
        }
    }
}

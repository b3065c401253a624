namespace Alerts
{
    internal class NotificationRecord
    {
        private int trackingIdentifier;
        private string content;

        public int TrackingIdentifier { get => this.trackingIdentifier; set => this.trackingIdentifier = value; }
        public string Content { get => this.content; set => this.content = value; }

        public NotificationRecord(string content, TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Notification notification)
        {
            this.TrackingIdentifier = notification.TrackingIdentifier;
            this.Content = content;
        }

        public NotificationRecord()
        {
        }
    }
}

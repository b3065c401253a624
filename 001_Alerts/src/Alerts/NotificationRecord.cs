/*
 * Pairs a string identifier with a notification's tracking number. The two-argument constructor
 * copies the integer, so later changes to that notification do not reach the record; the empty
 * constructor leaves 0 and null.
 */
namespace Alerts
{
    internal class NotificationRecord
    {
        private int trackingIdentifier;
        private string identifier;

        public int TrackingIdentifier { get => this.trackingIdentifier; set => this.trackingIdentifier = value; }
        public string Identifier { get => this.identifier; set => this.identifier = value; }

        public NotificationRecord(string identifier, TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Notification notification)
        {
            this.TrackingIdentifier = notification.TrackingIdentifier;
            this.Identifier = identifier;
        }

        public NotificationRecord()
        {
        }
    }
}

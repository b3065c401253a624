/*
 * Public message model with title, subject, content and per-platform delivery flags. Each instance
 * takes its tracking number from HexCodec.NextRandom at construction, so notifications built from
 * the same text still get their own numbers from that random source.
 */
using Alerts;

namespace TorsaRel.Welnorex.Sdk.Utils.Notification.Server
{
    public class Notification
    {
        private int trackingIdentifier;
        private string content;
        private string title;
        private string subject;
        private int iosBadge;
        private bool iosMutableContent;
        private bool androidHeadsUp;
        private bool highPriority;

        public int TrackingIdentifier { get => this.trackingIdentifier; set => this.trackingIdentifier = value; }
        public string Content { get => this.content; set => this.content = value; }
        public string Title { get => this.title; set => this.title = value; }
        public string Subject { get => this.subject; set => this.subject = value; }
        public int IOSBadge { get => this.iosBadge; set => this.iosBadge = value; }
        public bool IOSMutableContent { get => this.iosMutableContent; set => this.iosMutableContent = value; }
        public bool AndroidHeadsUp { get => this.androidHeadsUp; set => this.androidHeadsUp = value; }
        public bool HighPriority { get => this.highPriority; set => this.highPriority = value; }

        public Notification(string title, string subject, string content)
        {
            this.TrackingIdentifier = HexCodec.NextRandom();
            this.Title = title;
            this.Subject = subject;
            this.Content = content;
            // IOSBadge starts at -1 rather than 0, while the boolean flags keep their default
            // false until set.
            this.IOSBadge = -1;
        }
    }
}

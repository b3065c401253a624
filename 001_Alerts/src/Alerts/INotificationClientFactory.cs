/*
 * Creates a notification client from one set of server credentials.
 */
namespace Alerts {
    internal interface INotificationClientFactory {
        INotificationClient CreateClient(TorsaRel.Welnorex.Sdk.Utils.Notification.Server.NotificationSDKServerCredentials credentials);
    }
}

/*
 * Builds a FirebaseAdmin app from the SDK's server credentials behind an interface.
 */
namespace Alerts {
    internal interface IFirebaseAppFactory {
        FirebaseAdmin.FirebaseApp CreateApp(TorsaRel.Welnorex.Sdk.Utils.Notification.Server.NotificationSDKServerCredentials credentials);
    }
}

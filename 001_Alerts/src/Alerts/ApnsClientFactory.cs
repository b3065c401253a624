using TorsaRel.Welnorex.Sdk.Utils.Notification.Server;

namespace Alerts
{
	/// <summary>
	/// Factory used to create a APN app
	/// </summary>
	internal class ApnsClientFactory : INotificationClientFactory
	{
		/// <summary>
		/// Creates a new APN app.
		/// </summary>
		/// <param name="credentials">The SDK credentials</param>
		/// <returns>The Apple iOS application.</returns>
		public INotificationClient CreateClient(NotificationSDKServerCredentials credentials)
		{
			var client = new ApnsClient(
				credentials.IOSP8CertificatePath,
				credentials.IOSKeyID,
				credentials.IOSTeamID,
				credentials.IOSBundleID,
				!credentials.IOSUseSandboxGateway ? ResultKind.Production : ResultKind.Sandbox);

			return client;
		}
	}
}

using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Constants;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;

namespace Alerts
{
	/// <summary>
	/// Class representing an APN client
	/// </summary>
	internal class ApnsSender
	{
		/// <summary>
		/// The Apple application
		/// </summary>
		private readonly Lazy<INotificationClient> apnsClient;

		/// <summary>
		/// The notification timeout
		/// </summary>
		private readonly int timeout;

		/// <summary>
		/// Initializes a new instance of the <see cref="ApnsSender" /> class.
		/// </summary>
		/// <param name="iosAppFactory">Factory to create the application.</param>
		/// <param name="credentials">The credentials.</param>
		/// <param name="settings">The settings.</param>
		public ApnsSender(INotificationClientFactory iosAppFactory, NotificationSDKServerCredentials credentials, NotificationSDKServerSettings settings)
		{
			apnsClient = new Lazy<INotificationClient>(() => CreateApnsClient(credentials, iosAppFactory));
			timeout = settings.ThreadTimeout;
		}

		/// <summary>
		/// Creates the application used to access to Apple.
		/// </summary>
		/// <param name="credentials">The credentials to access to Apple.</param>
		/// <param name="factory">Factory to create an Apple application.</param>
		/// <returns>The Apple application object.</returns>
		private static INotificationClient CreateApnsClient(NotificationSDKServerCredentials credentials, INotificationClientFactory factory)
		{
			ValidateCredentials(credentials);
			return factory.CreateClient(credentials);
		}

		/// <summary>
		/// Creates a task to send the notification to a device.
		/// </summary>
		/// <param name="device">The recipient device.</param>
		/// <param name="notification">The notification to deliver.</param>
		/// <returns>the task that will send the message to the device.</returns>
		internal Func<Task> PrepareSend(NotificationIdentifier device, Notification notification)
		{
			INotificationClient client = apnsClient.Value;

			CheckPayloadSize(notification);
			ValidateRecipient(device);

			string payload = TokenProvider.BuildPayloadJson(notification.Title, notification.Subject, notification.Content, notification.IOSBadge, notification.IOSMutableContent);

			async Task SendAsync()
			{
				SendResult message = await client.SendNotificationAsync(payload, device.DeviceToken, null, timeout, 10, false).ConfigureAwait(false);
				if (message.IsSuccess == false)
				{
					throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.NOTIFICATION_PROVIDER_IOS_ERROR, message.Body.Reason.ToString());
				}
			}

			return SendAsync;
		}

		/// <summary>
		/// Calculates the message length from the notification title, subject, content, etc.
		/// </summary>
		/// <param name="notification">The notification.</param>
		/// <returns>The message length.</returns>
		internal static int ComputePayloadSize(Notification notification)
		{
			string payload = TokenProvider.BuildPayloadJson(notification.Title, notification.Subject, notification.Content, notification.IOSBadge, notification.IOSMutableContent);
			return Encoding.UTF8.GetBytes(payload).Length;
		}

		/// <summary>
		/// Validates the credentials.
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		private static void ValidateCredentials(NotificationSDKServerCredentials credentials)
		{
			if (credentials == null)
			{
				throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.CREDENTIALS_NULL);
			}

			if (File.Exists(credentials.IOSP8CertificatePath) == false ||
				String.IsNullOrEmpty(credentials.IOSKeyID) ||
				String.IsNullOrEmpty(credentials.IOSTeamID) ||
				String.IsNullOrEmpty(credentials.IOSBundleID))
			{
				throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.CREDENTIALS_IOS_INVALID);
			}
		}

		/// <summary>
		/// Validates the notification recipient.
		/// </summary>
		/// <param name="recipient">The recipient device.</param>
		private static void ValidateRecipient(NotificationIdentifier recipient)
		{
			string token = recipient.DeviceToken;
			if (String.IsNullOrEmpty(token) == false &&
				HexCodec.IsHexString(token) &&
				token.Length == 64)
			{
				return;
			}

			throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_INVALID);
		}

		/// <summary>
		/// Checks that the payload to be sent does not exceed the allowed size.
		/// </summary>
		/// <param name="notification">The notification.</param>
		private static void CheckPayloadSize(Notification notification)
		{
			if (ComputePayloadSize(notification) > NotificationSDKServer.MAX_PAYLOAD_LENGTH_IOS)
			{
				throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.NOTIFICATION_IOS_DATA_TOO_LONG);
			}
		}
	}
}

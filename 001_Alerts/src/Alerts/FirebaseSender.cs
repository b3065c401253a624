using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FirebaseAdmin;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Constants;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;
using Notification = TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Notification;

namespace Alerts
{
	/// <summary>
	/// Class representing an FCM client
	/// </summary>
	internal class FirebaseSender
	{
		private const string TitleKey = "title";
		private const string SubjectKey = "subject";
		private const string PayloadKey = "zenmerexPayload";
		private const string HeadsUpKey = "headsUp";

		/// <summary>
		/// The notification timeout.
		/// </summary>
		private readonly int timeout;

		/// <summary>
		/// The FCM application
		/// </summary>
		private readonly Lazy<FirebaseApp> firebaseApp;

		/// <summary>
		/// Initializes a new instance of the <see cref="FirebaseSender" /> class.
		/// </summary>
		/// <param name="firebaseAppFactory">The FCM application factory.</param>
		/// <param name="credentials">The SDK credentials.</param>
		/// <param name="settings">The SDK settings.</param>
		public FirebaseSender(IFirebaseAppFactory firebaseAppFactory, NotificationSDKServerCredentials credentials, NotificationSDKServerSettings settings)
		{
			timeout = settings.ThreadTimeout;
			firebaseApp = new Lazy<FirebaseApp>(() => CreateFirebaseApp(credentials, firebaseAppFactory));
		}

		/// <summary>
		/// Defines the application used to access to FCM project.
		/// </summary>
		/// <param name="credentials">The SDK credentials.</param>
		/// <param name="factory">Factory used to create a Firebase app.</param>
		/// <returns>The created Firebase application.</returns>
		private static FirebaseApp CreateFirebaseApp(NotificationSDKServerCredentials credentials, IFirebaseAppFactory factory)
		{
			ValidateCredentials(credentials);
			return factory.CreateApp(credentials);
		}

		/// <summary>
		/// Calculates the message length from the notification title, subject, content and payload.
		/// </summary>
		/// <param name="notification">The notification.</param>
		/// <returns>The message length.</returns>
		internal static int ComputeNotificationSize(Notification notification)
		{
			return GetMessageLength(CreateMessage(notification, String.Empty));
		}

		/// <summary>
		/// Capture the amount of data to be sent in the payload.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <returns>The message length.</returns>
		private static int GetMessageLength(Message message)
		{
			var length = 0;
			foreach (KeyValuePair<string, string> entry in message.Data)
			{
				byte[] keyBytes = Encoding.UTF8.GetBytes(entry.Key);
				length += keyBytes.Length;

				byte[] valueBytes = Encoding.UTF8.GetBytes(entry.Value);
				length += valueBytes.Length;
			}

			return length;
		}

		/// <summary>
		/// Creates an FCM message.
		/// </summary>
		/// <param name="notification">The notification.</param>
		/// <param name="notificationId">The notification identifier.</param>
		/// <returns>The created FCM message.</returns>
		private static Message CreateMessage(Notification notification, string notificationId)
		{
			var data = new Dictionary<string, string>
			{
				[TitleKey] = notification.Title,
				[SubjectKey] = notification.Subject,
				[PayloadKey] = notification.Content
			};

			if (notification.AndroidHeadsUp)
			{
				data[HeadsUpKey] = "1";
			}

			var message = new Message
			{
				Data = data,
				Token = notificationId
			};

			return message;
		}

		/// <summary>
		/// Creates a task to send the notification to a device.
		/// </summary>
		/// <param name="device">The recipient device.</param>
		/// <param name="notification">The notification to deliver.</param>
		/// <returns>the task that will send the message to the device.</returns>
		internal Func<Task> PrepareSend(NotificationIdentifier device, Notification notification)
		{
			var context = new FirebaseSendContext
			{
				owner = this,
				messaging = FirebaseMessaging.GetMessaging(firebaseApp.Value),
				message = CreateMessage(notification, device.RegistrationToken)
			};

			if (GetMessageLength(context.message) > NotificationSDKServer.MAX_PAYLOAD_LENGTH_ANDROID)
			{
				throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.NOTIFICATION_ANDROID_DATA_TOO_LONG);
			}

			return context.SendAsync;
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

			// 1: at least one form of the service account is required
			if (String.IsNullOrEmpty(credentials.AndroidFirebaseServiceAccountJson) &&
				credentials.AndroidFirebaseServiceAccountJsonStream == null &&
				credentials.AndroidFirebaseServiceAccountJsonBytes == null)
			{
				throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.CREDENTIALS_ANDROID_INVALID);
			}

			// 2.A: check the service account is a file
			if (String.IsNullOrEmpty(credentials.AndroidFirebaseServiceAccountJson) == false)
			{
				if (File.Exists(credentials.AndroidFirebaseServiceAccountJson) == false)
				{
					throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.CREDENTIALS_ANDROID_INVALID);
				}

				try
				{
					GoogleCredential.FromFile(credentials.AndroidFirebaseServiceAccountJson);
				}
				catch (Exception ex)
				{
					throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.CREDENTIALS_ANDROID_INVALID, ex);
				}
			}

			// 2.B: check the service account as a stream
			if (credentials.AndroidFirebaseServiceAccountJsonStream != null)
			{
				try
				{
					using (var teeStream = new MemoryStream())
					{
						credentials.AndroidFirebaseServiceAccountJsonStream.CopyTo(teeStream);
						credentials.AndroidFirebaseServiceAccountJsonStream.Seek(0, SeekOrigin.Begin);

						teeStream.Seek(0, SeekOrigin.Begin);
						GoogleCredential.FromStream(teeStream);
					}
				}
				catch (Exception ex)
				{
					throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.CREDENTIALS_ANDROID_INVALID, ex);
				}
			}

			// 2.C: check the service account is bytes
			if (credentials.AndroidFirebaseServiceAccountJsonBytes != null)
			{
				try
				{
					var json = Encoding.Unicode.GetString(credentials.AndroidFirebaseServiceAccountJsonBytes);
					GoogleCredential.FromJson(json);
				}
				catch (Exception ex)
				{
					throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.CREDENTIALS_ANDROID_INVALID, ex);
				}
			}
		}

		private sealed class FirebaseSendContext
		{
			public FirebaseSender owner;
			public FirebaseMessaging messaging;
			public Message message;
			public FirebaseSendContext()
			{
			}

			internal async Task SendAsync()
			{
				try
				{
					using (var cts = new CancellationTokenSource(owner.timeout))
					{
						await messaging.SendAsync(message, cts.Token).ConfigureAwait(false);
					}
				}
				catch (FirebaseMessagingException ex)
				{
					throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.NOTIFICATION_PROVIDER_ANDROID_ERROR, ex);
				}
				catch (NotificationSDKServerException)
				{
					throw;
				}
				catch (TaskCanceledException ex)
				{
					throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.INTERNAL_ERROR, ex);
				}
				catch(Exception ex)
				{
					throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.INTERNAL_ERROR, ex);
				}
			}
		}
	}
}

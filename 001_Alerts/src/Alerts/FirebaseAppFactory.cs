using System;
using System.IO;
using System.Text;
using FirebaseAdmin;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Http;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;

namespace Alerts
{
	/// <summary>
	/// Factory used to create a FCM app
	/// </summary>
	internal class FirebaseAppFactory : IFirebaseAppFactory
	{
		/// <summary>
		/// The HTTP client factory
		/// </summary>
		private readonly HttpClientFactory httpClientFactory;

		/// <summary>
		/// The Firebase application name factory
		/// </summary>
		private readonly Func<string> appNameFactory;

		/// <summary>
		/// Initializes a new instance of the <see cref="FirebaseAppFactory" /> class.
		/// </summary>
		public FirebaseAppFactory()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FirebaseAppFactory" /> class.
		/// </summary>
		/// <param name="httpClientFactory">The HTTP client factory.</param>
		/// <param name="appNameFactory">The application name factory.</param>
		internal FirebaseAppFactory(
			HttpClientFactory httpClientFactory,
			Func<string> appNameFactory)
		{
			this.httpClientFactory = httpClientFactory;
			this.appNameFactory = appNameFactory;
		}

		/// <summary>
		/// Creates a new FCM app.
		/// </summary>
		/// <param name="credentials">The SDK credentials.</param>
		/// <returns>The created firebase application.</returns>
		public FirebaseApp CreateApp(NotificationSDKServerCredentials credentials)
		{
			string json = null;

			if (credentials?.AndroidFirebaseServiceAccountJsonBytes != null)
			{
				json = Encoding.Unicode.GetString(credentials.AndroidFirebaseServiceAccountJsonBytes);
			}

			else if (credentials?.AndroidFirebaseServiceAccountJsonStream != null)
			{
				using (var reader = new StreamReader(credentials.AndroidFirebaseServiceAccountJsonStream))
				{
					json = reader.ReadToEnd();
				}
			}

			else if (credentials?.AndroidFirebaseServiceAccountJson != null)
			{
				json = File.ReadAllText(credentials.AndroidFirebaseServiceAccountJson);
			}

			GoogleCredential credential = GoogleCredential.FromJson(json);

			var options = new AppOptions()
			{
				Credential = credential
			};

			if (httpClientFactory != null)
			{
				options.HttpClientFactory = httpClientFactory;
			}

			string appName = appNameFactory != null
				? appNameFactory.Invoke()
				: json;

			FirebaseApp app = FirebaseApp.GetInstance(appName);

			if (app == null)
			{
				app = FirebaseApp.Create(options, appName);
			}

			return app;
		}
	}
}

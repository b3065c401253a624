/*
 * Collects what a notification server needs per platform: a Firebase service-account document for
 * Android, given as a string, a stream or a byte array, and token-based signing values for iOS.
 * The setters store what they receive without any checks, so incomplete or conflicting values only
 * surface where the credentials are consumed.
 */
using FirebaseAdmin;
using Google.Apis.Auth.OAuth2;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Jose;
using System.IO;
using System.Security.Cryptography;

namespace TorsaRel.Welnorex.Sdk.Utils.Notification.Server
{
    public class NotificationSDKServerCredentials
    {
        public String AndroidFirebaseServiceAccountJson { get; private set; }
        public Stream AndroidFirebaseServiceAccountJsonStream { get; private set; }
        public byte[] AndroidFirebaseServiceAccountJsonBytes { get; private set; }
        public bool IOSUseSandboxGateway { get; private set; }
        public String IOSP8CertificatePath { get; private set; }
        public String IOSKeyID { get; private set; }
        public String IOSTeamID { get; private set; }
        public String IOSBundleID { get; private set; }
        public bool WPconfigured { get; private set; }

        public NotificationSDKServerCredentials()
        {
            AndroidFirebaseServiceAccountJson = null;
            // iOS uses the sandbox gateway unless SetIOSPlatformCredentials passes false.
            IOSUseSandboxGateway = true;
            IOSP8CertificatePath = null;
            IOSTeamID = null;
            IOSBundleID = null;
            IOSKeyID = null;
        }

        public void SetAndroidFirebaseServiceAccountJson(string firebaseServiceAccountJson)
        {
            AndroidFirebaseServiceAccountJson = firebaseServiceAccountJson;
        }

        /// <summary>
        /// Only the reference is kept; the stream is not read, rewound or disposed here, so the
        /// caller owns its lifetime and position.
        /// </summary>
        public void SetAndroidFirebaseServiceAccountJsonStream(Stream firebaseServiceAccountJsonStream)
        {
            AndroidFirebaseServiceAccountJsonStream = firebaseServiceAccountJsonStream;
        }

        /// <summary>
        /// The array reference is stored, not copied, so later edits to the array show through the
        /// property.
        /// </summary>
        public void SetAndroidFirebaseServiceAccountJsonBytes(byte[] firebaseServiceAccountJsonBytes)
        {
            AndroidFirebaseServiceAccountJsonBytes = firebaseServiceAccountJsonBytes;
        }

        /// <summary>
        /// All five iOS values are replaced together; a null argument clears the matching property.
        /// </summary>
        public void SetIOSPlatformCredentials(bool useSandboxGateway, string p8CertificatePath, string keyID, string teamID, string bundleID)
        {
            IOSUseSandboxGateway = useSandboxGateway;
            IOSP8CertificatePath = p8CertificatePath;
            IOSKeyID = keyID;
            IOSTeamID = teamID;
            IOSBundleID = bundleID;
        }

    }
}

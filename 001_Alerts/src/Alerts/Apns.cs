/*
 * Builds the signed bearer token and the JSON body for push requests. TokenProvider strips the
 * outer lines from a key text, keeps the base64 in between, and signs an ES256 JWT from team,
 * bundle and key ids. The token is cached and signed again only when it comes within a minute of
 * expiry. BuildPayloadJson wraps title, body, badge, flag and an extra string in the nested
 * NotificationPayload types and serializes them through JsonHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Jose;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Alerts
{
    /// <summary>
    /// Keeps the key and ids given to the constructor; the only mutable state is the cached token
    /// and its time window, both rewritten by CreateToken.
    /// </summary>
    internal class TokenProvider
    {
        public readonly string PrivateKeyBase64;

        public readonly string KeyId;

        public readonly string TeamId;

        public readonly string BundleId;

        /// <summary>
        /// Null until Token is first read, so the first read always signs a new token.
        /// </summary>
        private string cachedToken;

        private DateTime expiresAt;

        private DateTime issuedAt;

        internal TokenProvider(string keyText, string keyId, string teamId, string bundleId)
        {
            // The text is trimmed, then split on '\n'; the first and last lines are dropped and
            // the rest joined. For example, a header line, two base64 lines and a footer line give
            // the two base64 lines run together. Text with fewer than three lines leaves nothing
            // to join, and Aggregate throws.
            List<string> lines = keyText.Trim().Split('\n').ToList();
            PrivateKeyBase64 = lines
                .Where((string line, int index) => index != 0 && index != lines.Count - 1)
                .Aggregate((string first, string second) => first + second);
            KeyId = keyId;
            TeamId = teamId;
            BundleId = bundleId;
        }

        internal string Token
        {
            get
            {
                // Tokens are reused until one minute before expiresAt. A token signed at minute t
                // expires at t+59, so the check first fails, and a new token is signed, just after
                // t+58.
                if (cachedToken == null || DateTime.UtcNow.AddMinutes(1) > expiresAt)
                {
                    cachedToken = CreateToken();
                }

                return cachedToken;
            }
        }

        private string CreateToken()
        {
            // The issue time is set one minute before now, and the expiry (next lines) 59 minutes
            // after now, giving a 60-minute window.
            issuedAt = DateTime.UtcNow.AddMinutes(-1);
            // Whole seconds since 1970-01-01, rounded; this is the numeric form the claim values
            // take.
            double issuedSeconds = Math.Round((issuedAt - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds, 0);
            expiresAt = DateTime.UtcNow.AddMinutes(59);
            double expiresSeconds = Math.Round((expiresAt - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds, 0);
            // The four claim names come from resource strings; the values are the two times in
            // seconds, TeamId and BundleId.
            Dictionary<string, object> claims = new Dictionary<string, object>();
            claims.Add(ResourceStrings.GetString(27888), issuedSeconds);
            claims.Add(ResourceStrings.GetString(27777), expiresSeconds);
            claims.Add(ResourceStrings.GetString(27781), TeamId);
            claims.Add(ResourceStrings.GetString(27833), BundleId);
            // Three JWT header entries, keyed and mostly valued from resource strings; the last
            // one carries KeyId.
            Dictionary<string, object> headers = new Dictionary<string, object>()
            {
                { ResourceStrings.GetString(27838), ResourceStrings.GetString(27826) },
                { ResourceStrings.GetString(27816), ResourceStrings.GetString(27820) },
                { ResourceStrings.GetString(27808), KeyId }
            };
            // The PKCS#8 bytes are decoded and imported as a CNG key on every signing, which
            // happens only when the cache is refreshed.
            CngKey key = CngKey.Import(Convert.FromBase64String(PrivateKeyBase64), CngKeyBlobFormat.Pkcs8PrivateBlob);
            return JWT.Encode(claims, key, JwsAlgorithm.ES256, headers);
        }

        /// <summary>
        /// Produces {"aps":{"alert":{"title","body"},"badge","mutable-content"},"zenmerexPayload"};
        /// all explicit names start lowercase, so the camel-case resolver leaves them unchanged.
        /// </summary>
        internal static string BuildPayloadJson(string title, string body, string zenmerexPayload, int badge, bool mutableContent = false)
        {
            return JsonHelper.Serialize(new NotificationPayload(title, body, zenmerexPayload, badge, mutableContent));
        }
    }

    /// <summary>
    /// Serialized shape for one notification; only the attributed properties are written.
    /// </summary>
    internal class NotificationPayload
    {
        private ApsPayload aps;

        private string zenmerexPayload;

        [JsonProperty("aps")]
        public ApsPayload Aps
        {
            get
            {
                return aps;
            }

            set
            {
                aps = value;
            }
        }

        [JsonProperty("zenmerexPayload")]
        public string ZenmerexPayload
        {
            get
            {
                return zenmerexPayload;
            }

            set
            {
                zenmerexPayload = value;
            }
        }

        public NotificationPayload(string title, string body, string zenmerexPayload, int badge, bool mutableContent)
        {
            Aps = new ApsPayload(title, body, badge, mutableContent);
            ZenmerexPayload = zenmerexPayload;
        }

        internal class ApsPayload
        {
            private AlertPayload alert;

            private int badge;

            private int mutableContent;

            [JsonProperty("alert")]
            public AlertPayload Alert
            {
                get
                {
                    return alert;
                }

                set
                {
                    alert = value;
                }
            }

            [JsonProperty("badge")]
            public int Badge
            {
                get
                {
                    return badge;
                }

                set
                {
                    badge = value;
                }
            }

            [JsonProperty("mutable-content")]
            public int MutableContent
            {
                get
                {
                    return mutableContent;
                }

                set
                {
                    mutableContent = value;
                }
            }

            public ApsPayload(string title, string body, int badge, bool mutableContent)
            {
                Alert = new AlertPayload(title, body);
                Badge = badge;
                // The flag is stored as 1 or 0, the integer form written under "mutable-content".
                MutableContent = mutableContent ? 1 : 0;
            }

            /// <summary>
            /// These are methods, not properties, so the serializer does not write them into the
            /// JSON.
            /// </summary>
            public bool HasValidBadge()
            {
                return Badge >= 0;
            }

            public bool IsMutable()
            {
                return MutableContent == 1;
            }

            internal class AlertPayload
            {
                private string title;

                private string body;

                [JsonProperty("title")]
                public string Title
                {
                    get
                    {
                        return title;
                    }

                    set
                    {
                        title = value;
                    }
                }

                [JsonProperty("body")]
                public string Body
                {
                    get
                    {
                        return body;
                    }

                    set
                    {
                        body = value;
                    }
                }

                public AlertPayload(string title, string body)
                {
                    Title = title;
                    Body = body;
                }
            }
        }
    }
}

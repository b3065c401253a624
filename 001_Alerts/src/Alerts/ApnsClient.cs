/*
 * Sends one push request per call over HTTP/2 and turns the reply into a SendResult. The host
 * comes from the environment passed at construction. The bearer token comes from a TokenProvider
 * built from the key file. A single HttpClient is made on first use and disposed with the client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Alerts
{
    internal sealed class ApnsClient : INotificationClient, IDisposable
    {
        /// <summary>
        /// Maps each ResultKind to a base host; any other value makes the lookup in
        /// SendNotificationAsync throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<ResultKind, string> Hosts = new Dictionary<ResultKind, string>()
        {
            { ResultKind.Production, ResourceStrings.GetString(27892) },
            { ResultKind.Development, ResourceStrings.GetString(27682) }
        };

        private const string ApnsIdHeader = "apns-id";

        private readonly ResultKind environment;
        private readonly TokenProvider tokenProvider;
        private readonly Lazy<HttpClient> httpClient;

        /// <summary>
        /// The key file is read at once, so a missing file fails here and not on the first send.
        /// </summary>
        internal ApnsClient(string keyFilePath, string keyId, string teamId, string bundleId, ResultKind environment)
        {
            this.environment = environment;
            tokenProvider = new TokenProvider(File.ReadAllText(keyFilePath), keyId, teamId, bundleId);
            httpClient = new Lazy<HttpClient>(() => new HttpClient());
        }

        public async Task<SendResult> SendNotificationAsync(string payloadJson, string deviceToken, string collapseId = null, int expiration = 0, int priority = 10, bool isSilent = false)
        {
            string path = ResourceStrings.GetString(27812) + deviceToken;
            // The request path is a fixed prefix plus the device token; the same path is also sent
            // as a header below.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(Hosts[environment] + path)){Version = new Version(2, 0), Content = new StringContent(payloadJson)};
            request.Headers.Authorization = new AuthenticationHeaderValue(ResourceStrings.GetString(27729), tokenProvider.Token);
            // TryAddWithoutValidation lets these two values past the header checks that Add
            // applies, which would otherwise throw on values they reject.
            request.Headers.TryAddWithoutValidation(ResourceStrings.GetString(27761), ResourceStrings.GetString(27753));
            request.Headers.TryAddWithoutValidation(ResourceStrings.GetString(27668), path);
            request.Headers.Add(ResourceStrings.GetString(27716), tokenProvider.BundleId);
            request.Headers.Add(ResourceStrings.GetString(27756), expiration.ToString());
            request.Headers.Add(ResourceStrings.GetString(27734), priority.ToString());
            // The push-type header value is one of two resource strings, chosen by isSilent.
            request.Headers.Add(ResourceStrings.GetString(27658), isSilent ? ResourceStrings.GetString(27697) : ResourceStrings.GetString(27707));
            // A null, empty or whitespace collapseId sends no collapse header at all.
            if (!string.IsNullOrWhiteSpace(collapseId))
            {
                request.Headers.Add(ResourceStrings.GetString(27690), collapseId);
            }

            // SendAsync does not throw on error status codes; the status only shows up in
            // IsSuccess.
            HttpResponseMessage response = await httpClient.Value.SendAsync(request);

            // The body is read and parsed whatever the status, so a failure reply gives its reason
            // and timestamp in Body.
            string responseJson = await response.Content.ReadAsStringAsync();
            return new SendResult()
            {
                IsSuccess = response.IsSuccessStatusCode,
                Body = JsonHelper.Deserialize<ResponseBody>(responseJson)
            };
        }

        /// <summary>
        /// Disposes the HttpClient only if a send ever created it, so disposing an unused client
        /// allocates nothing.
        /// </summary>
        public void Dispose()
        {
            if (httpClient.IsValueCreated)
            {
                httpClient.Value.Dispose();
            }
        }
    }
}

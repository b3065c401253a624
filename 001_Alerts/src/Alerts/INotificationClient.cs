/*
 * Disposable sender of one JSON payload to one device token that returns a FirebaseAdmin
 * SendResult; unless given, collapse id is null, expiration 0, priority 10 and silent false.
 */
namespace Alerts {
using System;
using System.Threading.Tasks;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;

    internal interface INotificationClient : IDisposable {
        Task<SendResult> SendNotificationAsync(string payloadJson,
            string deviceToken,
            string collapseId = null,
            int expiration = 0,
            int priority = 10,
            bool isSilent = false);
    }
}

namespace Alerts { using Alerts; 
using System;
using System.Threading.Tasks;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;

    internal enum ResultKind {
        Success,
        Failure,
        Production,
        Development,
        Sandbox = Development
    }

    internal interface INotificationClient : IDisposable {
        Task<SendResult> SendNotificationAsync(string target,
            string payload,
            string options = null,
            int attempt = 0,
            int maxAttempts = 10,
            bool dryRun = false);
    }
}

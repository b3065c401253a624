using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;
using Xunit;

namespace Alerts.Tests
{
    public class SendRejectionTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("alerts-").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        private string WriteFile(string name, string text)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static int SendError(NotificationSDKServerCredentials credentials, string identifier, Notification notification = null)
        {
            var server = new NotificationSDKServer(credentials);
            var error = Assert.Throws<NotificationSDKServerException>(() => server.SendNotification(identifier, notification ?? new Notification("t", "s", "c")));
            server.AwaitSendTerminationAndFinish();
            return error.ErrorCode;
        }

        private NotificationSDKServerCredentials IOSCredentials(string teamId = "TEAM123456")
        {
            var credentials = new NotificationSDKServerCredentials();
            var key = WriteFile("AuthKey.p8", "-----BEGIN PRIVATE KEY-----\nMIGTAgEAMBMGByqGSM49AgEGCCqGSM49AwEHBHkwdwIBAQQg\n-----END PRIVATE KEY-----");
            credentials.SetIOSPlatformCredentials(true, key, "KEY1234567", teamId, "com.example.app");
            return credentials;
        }

        [Fact]
        public void NullCredentialsAreRejected()
        {
            Assert.Equal(-5404, SendError(null, TestData.Android("fcm-token")));
            Assert.Equal(-5404, SendError(null, TestData.IOS()));
        }

        [Fact]
        public void AndroidNeedsAServiceAccount()
        {
            var credentials = new NotificationSDKServerCredentials();
            Assert.Equal(-5405, SendError(credentials, TestData.Android("fcm-token")));

            credentials.SetAndroidFirebaseServiceAccountJson(Path.Combine(folder, "missing.json"));
            Assert.Equal(-5405, SendError(credentials, TestData.Android("fcm-token")));

            credentials.SetAndroidFirebaseServiceAccountJson(WriteFile("not-an-account.json", "{\"hello\":\"world\"}"));
            Assert.Equal(-5405, SendError(credentials, TestData.Android("fcm-token")));
        }

        [Fact]
        public void AndroidServiceAccountStreamAndBytesAreChecked()
        {
            var credentials = new NotificationSDKServerCredentials();
            credentials.SetAndroidFirebaseServiceAccountJsonStream(new MemoryStream(Encoding.UTF8.GetBytes("not json")));
            Assert.Equal(-5405, SendError(credentials, TestData.Android("fcm-token")));

            credentials = new NotificationSDKServerCredentials();
            credentials.SetAndroidFirebaseServiceAccountJsonBytes(Encoding.Unicode.GetBytes("{}"));
            Assert.Equal(-5405, SendError(credentials, TestData.Android("fcm-token")));
        }

        [Fact]
        public void AndroidDataOver4096BytesIsRejected()
        {
            var credentials = new NotificationSDKServerCredentials();
            credentials.SetAndroidFirebaseServiceAccountJsonBytes(Encoding.Unicode.GetBytes(TestData.ServiceAccountJson("made-up-project")));
            var notification = new Notification("t", "s", new string('x', 4096));
            Assert.Equal(-5421, SendError(credentials, TestData.Android("fcm-token"), notification));
        }

        [Fact]
        public void IOSNeedsKeyFileAndIds()
        {
            var credentials = new NotificationSDKServerCredentials();
            credentials.SetIOSPlatformCredentials(true, Path.Combine(folder, "missing.p8"), "KEY1234567", "TEAM123456", "com.example.app");
            Assert.Equal(-5406, SendError(credentials, TestData.IOS()));
            Assert.Equal(-5406, SendError(IOSCredentials(teamId: ""), TestData.IOS()));
        }

        [Fact]
        public void IOSDeviceTokenMustBe64HexCharacters()
        {
            Assert.Equal(-5403, SendError(IOSCredentials(), TestData.IOS("0123456789abcdef")));
            Assert.Equal(-5403, SendError(IOSCredentials(), TestData.IOS(TestData.DeviceToken.Replace('a', 'g'))));
        }

        [Fact]
        public void IOSSendThroughTheSandboxGatewayEndsInTheErrorEvent()
        {
            var server = new NotificationSDKServer(IOSCredentials());
            var errors = new ConcurrentBag<NotificationSDKServerException>();
            server.OnSendNotificationError += (tracking, id, e) => errors.Add(e);
            server.SendNotification(TestData.IOS(), new Notification("t", "s", "c"));
            server.AwaitSendTerminationAndFinish();

            // The APNs host and path are hidden strings (null here), so the request can't be formed;
            // the sandbox gateway itself must still have its host entry.
            var error = Assert.Single(errors);
            Assert.Equal(-5400, error.ErrorCode);
            Assert.IsNotType<KeyNotFoundException>(error.InnerException);
        }

        [Fact]
        public void FinishedSendsLeaveTheQueue()
        {
            var server = new NotificationSDKServer(IOSCredentials());
            server.SendNotification(TestData.IOS(), new Notification("t", "s", "c"));
            var queue = (ConcurrentQueue<Task>)typeof(NotificationSDKServer).GetField("sendingQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);

            var watch = Stopwatch.StartNew();
            while (!queue.IsEmpty && watch.Elapsed < TimeSpan.FromSeconds(15))
            {
                Thread.Sleep(100);
            }
            server.AwaitSendTerminationAndFinish();
            Assert.True(queue.IsEmpty);
        }

        [Fact]
        public void IOSPayloadOver2048BytesIsRejected()
        {
            Assert.Equal(-5422, SendError(IOSCredentials(), TestData.IOS(), new Notification("t", "s", new string('x', 2000))));
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Alerts.Tests
{
    /// <summary>
    /// Starts the FCM stand-in (stubs/FcmStandIn) on a free port and routes this process's HTTPS
    /// through it. Its CA lands at the path that Alerts.runsettings gives as SSL_CERT_FILE.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public const string RegisteredToken = "registered-registration-token";
        private const string Folder = "/tmp/alerts-tests-fcm-stand-in";

        private readonly Process process;

        public string ServiceAccountPath { get; } = Path.Combine(Folder, "service-account.json");
        public string OutboxPath { get; } = Path.Combine(Folder, "outbox.jsonl");

        public StandInFixture()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(ServiceAccountPath, TestData.ServiceAccountJson("made-up-project"));
            File.Delete(OutboxPath);

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "FcmStandIn.dll"), port.ToString(), Path.Combine(Folder, "ca.pem"), ServiceAccountPath, OutboxPath, RegisteredToken })
            {
                start.ArgumentList.Add(argument);
            }
            process = Process.Start(start);
            if (process.StandardOutput.ReadLine()?.StartsWith("listening") != true)
            {
                throw new InvalidOperationException("the FCM stand-in did not start");
            }
            Environment.SetEnvironmentVariable("HTTPS_PROXY", "http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            process.Kill(true);
            process.WaitForExit();
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Alerts.Tests
{
    internal static class TestData
    {
        public const string DeviceToken = "0123456789abcdef0123456789abcdef0123456789abcdef0123456789abcdef";

        /// <summary>Version byte 1, then tag (1 byte), big-endian size (2 bytes) and value per field.</summary>
        public static string Identifier(params (int Tag, byte[] Value)[] fields)
        {
            var bytes = new List<byte> { 1 };
            foreach (var (tag, value) in fields)
            {
                bytes.AddRange(new[] { (byte)tag, (byte)(value.Length >> 8), (byte)value.Length });
                bytes.AddRange(value);
            }
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        public static string Android(string registrationToken) => Identifier((0, new byte[] { 1 }), (2, Encoding.UTF8.GetBytes(registrationToken)));

        public static string IOS(string deviceToken = DeviceToken) => Identifier((0, new byte[] { 2 }), (1, Encoding.UTF8.GetBytes(deviceToken)));

        public static string ServiceAccountJson(string projectId)
        {
            using var key = RSA.Create(2048);
            return JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["type"] = "service_account",
                ["project_id"] = projectId,
                ["private_key_id"] = "0a1b2c3d",
                ["private_key"] = key.ExportPkcs8PrivateKeyPem(),
                ["client_email"] = $"sender@{projectId}.iam.gserviceaccount.com",
                ["client_id"] = "100000000000000000001",
                ["token_uri"] = "https://oauth2.googleapis.com/token"
            });
        }
    }
}

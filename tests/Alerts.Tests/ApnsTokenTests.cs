/*
 * Checks that TokenProvider reads a PKCS#8 PEM key followed by a newline and that PrivateKeyBase64
 * decodes to exactly the key's PKCS#8 bytes.
 */
using System;
using System.Security.Cryptography;
using Xunit;

namespace Alerts.Tests
{
    public class ApnsTokenTests
    {
        [Fact]
        public void KeyFileEndingInANewlineGivesTheKeyBytes()
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var pem = key.ExportPkcs8PrivateKeyPem() + "\n";

            var provider = new TokenProvider(pem, "KEY1234567", "TEAM123456", "com.example.app");

            Assert.Equal(key.ExportPkcs8PrivateKey(), Convert.FromBase64String(provider.PrivateKeyBase64));
        }
    }
}

// Stand-in for two Google servers that can't be reached here: the OAuth2 token endpoint and the
// FCM v1 send endpoint. It is a TLS-terminating HTTPS proxy on 127.0.0.1. A process that names it
// in HTTPS_PROXY, and trusts the CA certificate it writes through SSL_CERT_FILE, has its requests
// to any host answered here. The token endpoint checks the JWT-bearer assertion against the
// service account's key; the send endpoint takes messages for the registration tokens it is given
// and appends them to the outbox file, one JSON line each.
//
// Usage: FcmStandIn <port> <ca-certificate.pem to write> <service-account.json> <outbox.jsonl> <registration-token>...
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace FcmStandIn
{
    internal sealed record Request(string Method, string Path, Dictionary<string, string> Headers, string Body);

    internal sealed class Program
    {
        private static readonly Regex SendPath = new Regex("^/v1/projects/([^/]+)/messages:send$");

        private readonly string projectId;
        private readonly string clientEmail;
        private readonly RSA accountKey = RSA.Create();
        private readonly string outboxPath;
        private readonly HashSet<string> registrationTokens;
        private readonly ConcurrentDictionary<string, DateTime> accessTokens = new ConcurrentDictionary<string, DateTime>();
        private readonly ConcurrentDictionary<string, X509Certificate2> certificates = new ConcurrentDictionary<string, X509Certificate2>();
        private readonly X509Certificate2 authority;
        private readonly object outboxLock = new object();

        private Program(string[] args)
        {
            using (var account = JsonDocument.Parse(File.ReadAllText(args[2])))
            {
                projectId = account.RootElement.GetProperty("project_id").GetString();
                clientEmail = account.RootElement.GetProperty("client_email").GetString();
                accountKey.ImportFromPem(account.RootElement.GetProperty("private_key").GetString());
            }
            outboxPath = args[3];
            registrationTokens = new HashSet<string>(args.Skip(4));

            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=FCM stand-in CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            authority = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddDays(7));
            File.WriteAllText(args[1], authority.ExportCertificatePem());
        }

        public static async Task Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: FcmStandIn <port> <ca-certificate.pem> <service-account.json> <outbox.jsonl> <registration-token>...");
                Environment.Exit(2);
            }

            var program = new Program(args);
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine($"listening on 127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => program.ServeAsync(client));
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var network = client.GetStream();
                    var connect = await ReadRequestAsync(network, false);
                    if (connect == null || connect.Method != "CONNECT")
                    {
                        await WriteAsync(network, "HTTP/1.1 405 Method Not Allowed\r\nContent-Length: 0\r\n\r\n");
                        return;
                    }

                    var host = connect.Path.Split(':')[0];
                    await WriteAsync(network, "HTTP/1.1 200 Connection established\r\n\r\n");
                    using var tls = new SslStream(network);
                    await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
                    {
                        ServerCertificate = CertificateFor(host),
                        ApplicationProtocols = new List<SslApplicationProtocol> { SslApplicationProtocol.Http11 }
                    });

                    Request request;
                    while ((request = await ReadRequestAsync(tls, true)) != null)
                    {
                        var (status, body) = Answer(request);
                        var bytes = Encoding.UTF8.GetBytes(body);
                        await WriteAsync(tls, $"HTTP/1.1 {(int)status} {status}\r\nContent-Type: application/json; charset=UTF-8\r\nContent-Length: {bytes.Length}\r\n\r\n");
                        await tls.WriteAsync(bytes);
                        await tls.FlushAsync();
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is AuthenticationException)
            {
            }
        }

        private (HttpStatusCode, string) Answer(Request request)
        {
            var path = request.Path.Split('?')[0];
            // Any POST whose path ends in /token, on any proxied host, is answered as the token
            // endpoint. Google serves token requests only at its own OAuth2 host.
            if (request.Method == "POST" && path.EndsWith("/token"))
            {
                return Token(request.Body);
            }

            var send = SendPath.Match(path);
            if (request.Method == "POST" && send.Success)
            {
                return Send(request, Uri.UnescapeDataString(send.Groups[1].Value));
            }

            return Error(HttpStatusCode.NotFound, "NOT_FOUND", "No such endpoint: " + path);
        }

        private (HttpStatusCode, string) Token(string body)
        {
            var form = body.Split('&').Select(pair => pair.Split('=', 2))
                .ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "");
            if (!form.TryGetValue("grant_type", out var grant) || grant != "urn:ietf:params:oauth:grant-type:jwt-bearer" ||
                !form.TryGetValue("assertion", out var assertion))
            {
                return (HttpStatusCode.BadRequest, "{\"error\":\"unsupported_grant_type\"}");
            }

            var parts = assertion.Split('.');
            bool valid = false;
            try
            {
                using var header = JsonDocument.Parse(Base64Url(parts[0]));
                using var claims = JsonDocument.Parse(Base64Url(parts[1]));
                // Only alg, the signature, iss and exp are checked. Google's token endpoint also
                // requires the aud claim to name the token URI, so an assertion with a wrong
                // audience is accepted here but refused there.
                valid = parts.Length == 3 &&
                    header.RootElement.GetProperty("alg").GetString() == "RS256" &&
                    accountKey.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), Base64Url(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1) &&
                    claims.RootElement.GetProperty("iss").GetString() == clientEmail &&
                    DateTimeOffset.FromUnixTimeSeconds(claims.RootElement.GetProperty("exp").GetInt64()) > DateTimeOffset.UtcNow;
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is KeyNotFoundException || e is InvalidOperationException || e is IndexOutOfRangeException)
            {
            }

            if (!valid)
            {
                // Every failed check gets the same error_description, which names the signature.
                // This happens even when the assertion has expired or has another issuer, cases
                // for which Google reports a different description.
                return (HttpStatusCode.BadRequest, "{\"error\":\"invalid_grant\",\"error_description\":\"Invalid JWT Signature.\"}");
            }

            var accessToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            accessTokens[accessToken] = DateTime.UtcNow.AddHours(1);
            return (HttpStatusCode.OK, JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["access_token"] = accessToken,
                ["expires_in"] = 3600,
                ["token_type"] = "Bearer"
            }));
        }

        private (HttpStatusCode, string) Send(Request request, string project)
        {
            request.Headers.TryGetValue("authorization", out var authorization);
            var bearer = authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7) : null;
            if (bearer == null || !accessTokens.TryGetValue(bearer, out var expiry) || expiry < DateTime.UtcNow)
            {
                return Error(HttpStatusCode.Unauthorized, "UNAUTHENTICATED", "Request had invalid authentication credentials.");
            }

            if (project != projectId)
            {
                return Error(HttpStatusCode.Forbidden, "PERMISSION_DENIED", "The caller does not have permission on project " + project + ".");
            }

            string message, token;
            try
            {
                // The message is only required to be a JSON object under "message". FCM v1 rejects
                // unknown or malformed message fields with INVALID_ARGUMENT, but here they pass
                // through to the outbox unchecked.
                using var body = JsonDocument.Parse(request.Body);
                var element = body.RootElement.GetProperty("message");
                message = element.GetRawText();
                token = element.TryGetProperty("token", out var value) ? value.GetString() : null;
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
            {
                return Error(HttpStatusCode.BadRequest, "INVALID_ARGUMENT", "Invalid JSON payload received.");
            }

            // Only a token target is accepted. A message addressed to a topic or a condition,
            // which FCM v1 delivers, gets the UNREGISTERED 404 here because it has no token.
            if (token == null || !registrationTokens.Contains(token))
            {
                return (HttpStatusCode.NotFound, ErrorBody(404, "NOT_FOUND", "Requested entity was not found.",
                    ",\"details\":[{\"@type\":\"type.googleapis.com/google.firebase.fcm.v1.FcmError\",\"errorCode\":\"UNREGISTERED\"}]"));
            }

            lock (outboxLock)
            {
                File.AppendAllText(outboxPath, message.ReplaceLineEndings(" ") + "\n");
            }

            var name = $"projects/{projectId}/messages/0:{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}%{Convert.ToHexString(RandomNumberGenerator.GetBytes(8))}";
            return (HttpStatusCode.OK, JsonSerializer.Serialize(new Dictionary<string, string> { ["name"] = name }));
        }

        private static (HttpStatusCode, string) Error(HttpStatusCode status, string code, string message)
        {
            return (status, ErrorBody((int)status, code, message, ""));
        }

        private static string ErrorBody(int status, string code, string message, string details)
        {
            return $"{{\"error\":{{\"code\":{status},\"message\":{JsonSerializer.Serialize(message)},\"status\":\"{code}\"{details}}}}}";
        }

        private X509Certificate2 CertificateFor(string host)
        {
            return certificates.GetOrAdd(host, name =>
            {
                using var key = RSA.Create(2048);
                var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var alternativeNames = new SubjectAlternativeNameBuilder();
                alternativeNames.AddDnsName(name);
                request.CertificateExtensions.Add(alternativeNames.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using var issued = request.Create(authority, DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddDays(1), RandomNumberGenerator.GetBytes(12));
                using var withKey = issued.CopyWithPrivateKey(key);
                return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
            });
        }

        private static async Task<Request> ReadRequestAsync(Stream stream, bool withBody)
        {
            var line = await ReadLineAsync(stream);
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }

            var start = line.Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string header;
            while (!string.IsNullOrEmpty(header = await ReadLineAsync(stream)))
            {
                var colon = header.IndexOf(':');
                headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
            }

            var body = new MemoryStream();
            if (withBody && headers.TryGetValue("transfer-encoding", out var encoding) && encoding.Contains("chunked"))
            {
                int size;
                while ((size = Convert.ToInt32((await ReadLineAsync(stream)).Split(';')[0], 16)) > 0)
                {
                    await CopyAsync(stream, body, size);
                    await ReadLineAsync(stream);
                }
                await ReadLineAsync(stream);
            }
            else if (withBody && headers.TryGetValue("content-length", out var length))
            {
                await CopyAsync(stream, body, int.Parse(length));
            }

            return new Request(start[0], start.Length > 1 ? start[1] : "", headers, Encoding.UTF8.GetString(body.ToArray()));
        }

        private static async Task CopyAsync(Stream stream, Stream target, int count)
        {
            var buffer = new byte[count];
            await stream.ReadExactlyAsync(buffer);
            target.Write(buffer);
        }

        private static async Task<string> ReadLineAsync(Stream stream)
        {
            var line = new List<byte>();
            var one = new byte[1];
            while (await stream.ReadAsync(one) == 1)
            {
                if (one[0] == '\n')
                {
                    return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
                }
                line.Add(one[0]);
            }
            return line.Count > 0 ? Encoding.UTF8.GetString(line.ToArray()) : null;
        }

        private static async Task WriteAsync(Stream stream, string text)
        {
            await stream.WriteAsync(Encoding.ASCII.GetBytes(text));
            await stream.FlushAsync();
        }

        private static byte[] Base64Url(string text)
        {
            var padded = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(padded.PadRight(padded.Length + (4 - padded.Length % 4) % 4, '='));
        }
    }
}

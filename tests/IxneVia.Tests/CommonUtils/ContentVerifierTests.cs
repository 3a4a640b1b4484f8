using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Ixnevia.Extensions.Validation;
using IxneVia.Client.CommonUtils.JWT;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    // An app's files are checked against the hashes of its signed verified_contents.json.
    public class ContentVerifierTests
    {
        private static string Sha256(string text)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }

        private static ExtensionInfo NewApp(string config, string contents)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ixnevia-app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "_metadata"));
            File.WriteAllText(Path.Combine(dir, "config.json"), config);
            if (contents != null)
            {
                File.WriteAllText(Path.Combine(dir, "_metadata", "verified_contents.json"), contents);
            }
            return new ExtensionInfo { UID = "app", PathOnDisk = dir, Version = new Version(1, 0) };
        }

        [Fact]
        public void AResourceIsCheckedAgainstItsListedHash()
        {
            string contents = "{\"hashes\":{\"config.json\":\"" + Sha256("{\"a\":1}") + "\"},\"global\":\"g\",\"signature\":\"s\"}";

            using (var verifier = new ContentVerifier(NewApp("{\"a\":1}", contents), null, true, null))
            {
                Assert.Equal(ContentVerifier.eFailureReason.NoFailure, verifier.VerifyResource("config.json").Result);
                Assert.Equal(ContentVerifier.eFailureReason.NoHashesForFile, verifier.VerifyResource("other.json").Result);
            }
            using (var verifier = new ContentVerifier(NewApp("{\"a\":2}", contents), null, true, null))
            {
                Assert.Equal(ContentVerifier.eFailureReason.HashMismatch, verifier.VerifyResource("config.json").Result);
            }
            // Read through the app's resource provider when the verifier is handed one.
            var app = NewApp("{\"a\":1}", contents);
            using (var verifier = new ContentVerifier(app, null, true, new Ixnevia.Extensions.ResourceProvider.ExtensionResourceProvider(app)))
            {
                Assert.Equal(ContentVerifier.eFailureReason.NoFailure, verifier.VerifyResource("config.json").Result);
                File.WriteAllText(Path.Combine(app.PathOnDisk, "config.json"), "{\"a\":3}");
                Assert.Equal(ContentVerifier.eFailureReason.HashMismatch, verifier.VerifyResource("config.json").Result);
            }
            using (var verifier = new ContentVerifier(NewApp("{\"a\":1}", null), null, true, null))
            {
                Assert.Equal(ContentVerifier.eFailureReason.NoSignatureFile, verifier.VerifyResource("config.json").Result);
            }
        }

        [Fact]
        public void ContentsNotSignedWithTheStoreKeyAreRefused()
        {
            string header = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\",\"typ\":\"JWT\"}")).TrimEnd('=');
            string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"sig\":\"forged\"}")).TrimEnd('=');
            string token = header + "." + payload + "." + Convert.ToBase64String(new byte[128]).TrimEnd('=');
            string contents = "{\"hashes\":{\"config.json\":\"" + Sha256("x") + "\"},\"global\":\"g\",\"signature\":\"" + token + "\"}";

            var verifier = new ContentVerifier(NewApp("x", contents), null, true);

            Assert.Equal(ContentVerifier.eFailureReason.SignatureError, verifier.Verify(false).Result);
        }

        private static string B64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            var body = new MemoryStream();
            foreach (var part in parts) body.Write(part, 0, part.Length);
            var len = (int)body.Length;
            var head = len < 128 ? new[] { tag, (byte)len } : new[] { tag, (byte)0x82, (byte)(len >> 8), (byte)len };
            var all = new MemoryStream();
            all.Write(head, 0, head.Length);
            body.WriteTo(all);
            return all.ToArray();
        }

        // The signature check under the content hashes: a token verifies only with its key and its own payload.
        [Fact]
        public void ATokenVerifiesOnlyWithItsKeyAndUnchangedPayload()
        {
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                var key = rsa.ExportParameters(false);
                var modulus = new byte[key.Modulus.Length + 1];
                Array.Copy(key.Modulus, 0, modulus, 1, key.Modulus.Length);
                var algorithm = Der(0x30, Der(0x06, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 }), new byte[] { 0x05, 0x00 });
                var spki = Der(0x30, algorithm, Der(0x03, new byte[] { 0 }, Der(0x30, Der(0x02, modulus), Der(0x02, key.Exponent))));
                string pem = "-----BEGIN PUBLIC KEY-----\n" + Convert.ToBase64String(spki) + "\n-----END PUBLIC KEY-----";

                string signedPart = B64Url(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\"}")) + "." + B64Url(Encoding.UTF8.GetBytes("{\"sig\":\"abc\"}"));
                string signature = B64Url(rsa.SignData(Encoding.ASCII.GetBytes(signedPart), CryptoConfig.MapNameToOID("SHA256")));

                Assert.Equal("{\"sig\":\"abc\"}", JwtToken.Create(signedPart + "." + signature, pem).Payload);
                string changed = signedPart.Substring(0, signedPart.IndexOf('.') + 1) + B64Url(Encoding.UTF8.GetBytes("{\"sig\":\"abd\"}"));
                Assert.Throws<CryptographicException>(() => JwtToken.Create(changed + "." + signature, pem));
            }
        }
    }
}

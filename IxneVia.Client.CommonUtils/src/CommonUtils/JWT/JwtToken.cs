using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.CommonUtils.JWT
{
    /// <summary>
    /// A JSON web token (header.payload.signature, base64url) whose RS256 signature was checked
    /// against an RSA public key in PEM form ("BEGIN PUBLIC KEY").
    /// </summary>
    public class JwtToken
    {
        public string Header { get; private set; }
        public string Payload { get; private set; }

        private JwtToken()
        {
        }

        /// <summary>
        /// Throws when the token is malformed, is not RS256, or its signature does not match the key.
        /// </summary>
        public static JwtToken Create(string i_Token, string i_PublicKeyPem)
        {
            var parts = i_Token?.Split('.');
            if (parts == null || parts.Length != 3)
            {
                throw new FormatException("JWT must have three parts");
            }

            var header = Encoding.UTF8.GetString(FromBase64Url(parts[0]));
            var alg = (string)JObject.Parse(header)["alg"];
            if (alg != "RS256")
            {
                throw new NotSupportedException("JWT algorithm '" + alg + "' is not supported");
            }

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(ReadPublicKey(i_PublicKeyPem));
                var signed = Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]);
                if (!rsa.VerifyData(signed, CryptoConfig.MapNameToOID("SHA256"), FromBase64Url(parts[2])))
                {
                    throw new CryptographicException("JWT signature mismatch");
                }
            }

            return new JwtToken
            {
                Header = header,
                Payload = Encoding.UTF8.GetString(FromBase64Url(parts[1]))
            };
        }

        private static byte[] FromBase64Url(string i_Value)
        {
            var base64 = i_Value.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }

        /// <summary>
        /// SubjectPublicKeyInfo (DER): SEQUENCE { SEQUENCE { OID, NULL }, BIT STRING { SEQUENCE {
        /// INTEGER modulus, INTEGER exponent } } }.
        /// </summary>
        internal static RSAParameters ReadPublicKey(string i_Pem)
        {
            var base64 = i_Pem.Replace("-----BEGIN PUBLIC KEY-----", "").Replace("-----END PUBLIC KEY-----", "");
            using (var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(base64))))
            {
                ReadTag(reader, 0x30);
                reader.ReadBytes(ReadTag(reader, 0x30));
                ReadTag(reader, 0x03);
                reader.ReadByte(); // unused bits of the bit string
                ReadTag(reader, 0x30);
                return new RSAParameters
                {
                    Modulus = ReadInteger(reader),
                    Exponent = ReadInteger(reader)
                };
            }
        }

        private static byte[] ReadInteger(BinaryReader i_Reader)
        {
            var bytes = i_Reader.ReadBytes(ReadTag(i_Reader, 0x02));
            var start = 0;
            while (start < bytes.Length - 1 && bytes[start] == 0)
            {
                start++;
            }
            var value = new byte[bytes.Length - start];
            Array.Copy(bytes, start, value, 0, value.Length);
            return value;
        }

        private static int ReadTag(BinaryReader i_Reader, byte i_Tag)
        {
            if (i_Reader.ReadByte() != i_Tag)
            {
                throw new FormatException("Unexpected DER tag in public key");
            }
            int length = i_Reader.ReadByte();
            if ((length & 0x80) != 0)
            {
                var count = length & 0x7F;
                length = 0;
                for (var i = 0; i < count; i++)
                {
                    length = (length << 8) | i_Reader.ReadByte();
                }
            }
            return length;
        }
    }
}

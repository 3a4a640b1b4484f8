using System;
using System.Security.Cryptography;
using System.Text;
using IxneVia.Client.CommonUtils.JWT;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public static class Utils
    {
        /// <summary>
        /// The store's publishing key, the one app contents are signed with (see Ixnevia.Extensions'
        /// ContentVerifier).
        /// </summary>
        private const string k_StorePublicKeyPem = "-----BEGIN PUBLIC KEY-----\nMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDTyKO+ElRBCl8lLYaCHbkk352b\npptBTKG7l6Y/uX7M1b+pYeb59MVx5z6pTihXTljHCHcjUM8e8wA9JIrkRhJrTTmq\nnKYBYo4laZlKukmhjLfqX1EcH0/ZeTo4ulMijgj6+Xy7qsSyawiFyrTVNHfFeqd5\nvb8z8ojiN93cdksvMQIDAQAB\n-----END PUBLIC KEY-----";

        /// <summary>
        /// True only when i_Signature (base64) is the store's RSA-SHA256 signature of the text's
        /// UTF-8 bytes; an empty or malformed signature is false.
        /// </summary>
        public static bool VerifySigning(string i_Text, string i_Signature)
        {
            if (string.IsNullOrEmpty(i_Text) || string.IsNullOrEmpty(i_Signature))
            {
                return false;
            }

            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(JwtToken.ReadPublicKey(k_StorePublicKeyPem));
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(i_Text), CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(i_Signature));
                }
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// MD5 of the text's UTF-8 bytes as lower-case hex, the form the chat server takes a
        /// password hash in.
        /// </summary>
        public static string MD5HashUTF8(string i_Text)
        {
            return HashAlgorithmHelper.ComputeMD5Hash(i_Text, false);
        }

        /// <summary>Copies the rest of the input to the output.</summary>
        public static void CopyStream(System.IO.Stream i_Input, System.IO.Stream i_Output)
        {
            i_Input.CopyTo(i_Output);
        }

        /// <summary>
        /// An app's id, fixed by its author and name: the same pair always gives the same id.
        /// </summary>
        public static string CalculatePackageId(string i_Author, string i_Name)
        {
            return MD5HashUTF8((i_Author ?? string.Empty) + "\n" + (i_Name ?? string.Empty));
        }
    }
}

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// Encrypts the passwords and tokens kept in the local settings (DES, CBC, Base64 text).
    /// </summary>
    public static class DESHelper
    {
        private static readonly byte[] s_Key = Encoding.ASCII.GetBytes("IxVsCred");
        private static readonly byte[] s_IV = Encoding.ASCII.GetBytes("IxVsInit");

        public static string Encrypt(string plainText)
        {
            using (var des = DES.Create())
            using (var output = new MemoryStream())
            {
                using (var crypto = new CryptoStream(output, des.CreateEncryptor(s_Key, s_IV), CryptoStreamMode.Write))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Throws on text that is not Base64 or was not made by Encrypt.
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            using (var des = DES.Create())
            using (var input = new MemoryStream(Convert.FromBase64String(cipherText)))
            using (var crypto = new CryptoStream(input, des.CreateDecryptor(s_Key, s_IV), CryptoStreamMode.Read))
            using (var reader = new StreamReader(crypto, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    /// <summary>
    /// Hashes as hex strings.
    /// </summary>
    public static class HashAlgorithmHelper
    {
        public enum HashType
        {
            MD5,
            SHA1,
            SHA256,
            SHA512
        }

        /// <summary>
        /// Lower-case hex of the hash of the rest of the stream.
        /// </summary>
        public static string ComputeHash(HashType i_Type, Stream i_Stream)
        {
            using (HashAlgorithm algorithm = Create(i_Type))
            {
                return ToHex(algorithm.ComputeHash(i_Stream), false);
            }
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes of the text, as hex in the case asked for.
        /// </summary>
        public static string ComputeMD5Hash(string i_Text, bool i_UpperCase)
        {
            using (HashAlgorithm algorithm = MD5.Create())
            {
                return ToHex(algorithm.ComputeHash(Encoding.UTF8.GetBytes(i_Text ?? string.Empty)), i_UpperCase);
            }
        }

        private static HashAlgorithm Create(HashType i_Type)
        {
            switch (i_Type)
            {
                case HashType.MD5:
                    return MD5.Create();
                case HashType.SHA1:
                    return SHA1.Create();
                case HashType.SHA512:
                    return SHA512.Create();
                default:
                    return SHA256.Create();
            }
        }

        private static string ToHex(byte[] i_Bytes, bool i_UpperCase)
        {
            var result = new StringBuilder(i_Bytes.Length * 2);
            foreach (byte b in i_Bytes)
            {
                result.Append(b.ToString(i_UpperCase ? "X2" : "x2"));
            }
            return result.ToString();
        }
    }
}

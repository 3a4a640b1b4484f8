using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IxneVia.BL.Interfaces.Settings.Extensions;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// Hashes of a user's e-mail address, taken over its normalized form (lower case, no
    /// surrounding spaces) and written as lower-case hex.
    /// </summary>
    public static class EmailHasher
    {
        public static string NormalizeEmails(string i_Email)
        {
            return i_Email?.Trim().ToLowerInvariant();
        }

        public static string StringToSHA1(string i_Text)
        {
            using (var algorithm = SHA1.Create())
                return Hash(algorithm, i_Text);
        }

        public static string StringToSHA256(string i_Text)
        {
            using (var algorithm = SHA256.Create())
                return Hash(algorithm, i_Text);
        }

        public static string StringToMD5(string i_Text)
        {
            using (var algorithm = MD5.Create())
                return Hash(algorithm, i_Text);
        }

        /// <summary>
        /// The hashes handed in by name ("sha1", "sha256", "md5", in any case), as lower-case
        /// hex; null when none of them holds a value.
        /// </summary>
        public static EmailHashes GetHashesObject(IDictionary<string, string> i_HashParams)
        {
            string sha1 = HashValue(i_HashParams, "sha1");
            string sha256 = HashValue(i_HashParams, "sha256");
            string md5 = HashValue(i_HashParams, "md5");
            if (sha1 == null && sha256 == null && md5 == null)
            {
                return null;
            }
            return new EmailHashes { SHA1 = sha1, SHA256 = sha256, MD5 = md5 };
        }

        private static string HashValue(IDictionary<string, string> i_HashParams, string i_Name)
        {
            string value = i_HashParams?.FirstOrDefault(p => string.Equals(p.Key, i_Name, System.StringComparison.OrdinalIgnoreCase)).Value;
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim().ToLowerInvariant();
        }

        private static string Hash(HashAlgorithm i_Algorithm, string i_Text)
        {
            byte[] hash = i_Algorithm.ComputeHash(Encoding.UTF8.GetBytes(i_Text ?? string.Empty));
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }
    }
}

using System.Linq;
using System.Security.Cryptography;
using System.Text;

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

        private static string Hash(HashAlgorithm i_Algorithm, string i_Text)
        {
            byte[] hash = i_Algorithm.ComputeHash(Encoding.UTF8.GetBytes(i_Text ?? string.Empty));
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }
    }
}

using System.Collections.Generic;

namespace IxneVia.BL.Interfaces.Services
{
    public interface IHashEmailUtilsService
    {
        /// <summary>
        /// Return true if the current user has hash_email to send to extensions
        /// </summary>
        bool HasHashEmail();

        /// <summary>
        /// Generate and return hash value for the following hash_email keys:
        /// hash_email - for the default hash that should be used for the current extension.
        /// hash_email_alt - alternative hash #1
        /// hash_email_alt2 - alternative hash #2
        /// </summary>
        Dictionary<string, string> GetHashEmail(string uid);

        /// <summary>
        /// Validate an alternative HS against hash_email
        /// </summary>
        bool ValidateAltHash(string input, out string outAlt);
    }
}

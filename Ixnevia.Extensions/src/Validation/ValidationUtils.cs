/*
 * Decides from static lists and feature flags whether an extension must have its content
 * validated. ValidateExtension checks in a fixed order: excluded types first, then the two
 * Features flags, then the forced lists, then the caller's list. The forced list and the whitelist
 * can be replaced or cleared at run time; the immutable set cannot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixnevia.Extensions.Validation
{
    public sealed class ValidationUtils
    {
        /// <summary>
        /// SetForcedValidateList never touches this set, so its entries stay forced even after the
        /// configurable list is cleared.
        /// </summary>
        private static readonly HashSet<string> _immutableForceExtensionValidation = new HashSet<string>(new[]
        {
            "ppagiehdogdjlomggmoejfamedbjggdggnjbilhe"
        });
        private static HashSet<string> _forceExtensionValidation = new HashSet<string>();

        // Default extension validation white list, can be overridden.
        private static HashSet<string> _extensionValidationWhiteList = new HashSet<string>()
        {
            "ggfmakpbllghoepnmfelddbminamnbmfelbahfdp",
            "ecbhmmfmjonpojpbedhhhbjanafifbbcjofikdim",
            "ojgnfnbjckbpfaciphphehonokbggjhpnnoafack"
        };

        /// <summary>
        /// Type exclusion wins over everything: a BuiltIn extension whose UID is in the immutable
        /// set still returns false. Passing includeTracking as false skips only the tracking flag,
        /// and the whitelist is not consulted here.
        /// </summary>
        public static bool ValidateExtension(string uid, ExtensionType type, bool includeTracking = true, HashSet<string> forceList = null)
        {
            // disable validation - do not validate any extension
            if (IgnoreValidationByType(type))
                return false;

            if (includeTracking && Features.kTrackExtensionValidation)
                return true;
            
            // validate all - validate all apps
            if (Features.kExtensionValidation)
                return true;

            if (ForceExtensionValidation(uid))
                return true;

            if (forceList?.Contains(uid) == true)
                return true;
            
            return false;
        }

        /// <summary>
        /// Configured external list of extensions to force validation
        /// </summary>
        public static void SetForcedValidateList(IEnumerable<string> uids)
        {
            // Null empties the current set in place; any other input replaces it with a new set,
            // so later changes to the caller's collection have no effect and duplicates collapse.
            if (uids == null)
            {
                _forceExtensionValidation.Clear();
                return;
            }
            _forceExtensionValidation = new HashSet<string>(uids);
        }

        /// <summary>
        /// Follows the same replace-or-clear rule as SetForcedValidateList; clearing also removes
        /// the three default entries.
        /// </summary>
        public static void SetValidateListWhiteList(IEnumerable<string> uids)
        {
            if (uids == null)
            {
                _extensionValidationWhiteList.Clear();
                return;
            }

            _extensionValidationWhiteList = new HashSet<string>(uids);
        }

        /// <summary>
        /// returns true if extension Id is in the list of extension to force validation
        /// </summary>
        public static bool ForceExtensionValidation(string uid)
        {
            // Extra check if immutable validaion list contains the UID
            if (_forceExtensionValidation.Contains(uid) || _immutableForceExtensionValidation.Contains(uid))
                return true;
            return false;
        }

        public static bool IsWhiteListForValidation(string uid)
        {
            return _extensionValidationWhiteList.Contains(uid);
        }

        /// <summary>
        /// Returns true for the five listed types only; every other type goes on to the rules in
        /// ValidateExtension.
        /// </summary>
        public static bool IgnoreValidationByType(ExtensionType type)
        {
            switch (type)
            {
                case ExtensionType.BuiltIn:
                case ExtensionType.Skin:
                case ExtensionType.Giveaway:
                case ExtensionType.TCApp:
                case ExtensionType.TSSkin:
                    return true;
            }
            return false;
        }
    }
}

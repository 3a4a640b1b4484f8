/*
 * Decides which extensions may call the internal and the store APIs. The static constructor runs
 * once, on first use of the class, and fills the whitelist from the login session. Internal access
 * is granted when the extension's UID is on that list, or when its author equals "Ixnevia"
 * ignoring case. Store access is granted only to one fixed package id, compared by exact string
 * equality.
 */
using Ixnevia.Extensions;
using IxneVia.Client.BL;
using System.Collections.Generic;

namespace IxneVia.Client.Core.ODKv2.Permissions
{
    public sealed class ApiPermissionsHelper
    {
        #region Members

        public static List<string> InternalWhitelist { get; private set;}

        #endregion

        static ApiPermissionsHelper()
        {
            InternalWhitelist = LoginSession.Instance.GetInternalWhitelist();
            // The built-in list is used only when the session returns null; an empty list from the
            // session is kept, and then no UID is granted access by the whitelist.
            if (InternalWhitelist == null)
            {
                InternalWhitelist = new List<string>
                {
                    "mgnlnigokdjebhjfkoecdlpfbielplkiagkfcbco",
                    "bgoippoikbkphbjoamiejccekofodojkeapohpoo",
                    "jdegahkkdbjbcgkklfibepphggjbjdeognaeiaol",
                    "jbjipmeaboafgekieebcckfcfodcffomeeflblih",
                    "packagespage"
                };
            }
        }
        
        public static bool AllowIxneviaInternalApi(IExtensionData extensionData)
        {
            if (extensionData == null)
                return false;

            // List Contains compares strings case-sensitively, so a UID that differs only in
            // letter case is not matched here and falls through to the author check.
            if (InternalWhitelist?.Contains(extensionData.UID) ?? false)
                return true;

            if (extensionData?.Author?.Equals("Ixnevia", System.StringComparison.InvariantCultureIgnoreCase) == true)
                return true;

            return false;
        }

        public static bool AllowIxneviaStoreApi(IExtensionData extensionData)
        {
            if (extensionData == null)
                return false;

            const string storePackageId = "ojgnfnbjckbpfaciphphehonokbggjhpnnoafack";

            // The explicit null test is needed because calling Equals on a null UID would throw.
            if (extensionData.UID != null && extensionData.UID.Equals(storePackageId))
                return true;

            return false;
        }
    }
}

using System.Collections.Generic;

namespace IxneVia.Client.Core.ODKv2.Games
{
    /// <summary>
    /// The apps that, beside the game events provider app itself, get the provider's API: the
    /// event tester app, which plays recorded game events to the other apps.
    /// </summary>
    public static class ProvidersExtensionsWhitelist
    {
        private static readonly HashSet<string> s_UIDs = new HashSet<string> { "<EVENT_TESTER_APP_UID>" };

        public static bool IsWhitelisted(string i_UID)
        {
            return i_UID != null && s_UIDs.Contains(i_UID);
        }
    }
}

/*
 * Holds per-tab values for a browser tab: a hidden flag, a game id, a GameBrowserRules value and
 * an Extension.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.RemoteConfiguration;
using IxneVia.Client.Core.ViewModels.Browser;

namespace IxneVia.Client.Core.Browser
{
    public struct BrowserTabExtraData
    {
        public bool BrowserWasHidden { get; set; }
        public int GameId { get; set; }

        public GameBrowserRules rules { get; set; }

        public Extension Extension { get; set; }
    }
}

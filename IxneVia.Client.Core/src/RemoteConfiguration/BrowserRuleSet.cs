/*
 * Data shapes for the browser_rules.json remote file: per-game rule lists keyed by integer game
 * id, each rule holding a name, an action and a list of steps.
 */
using System.Collections.Generic;

namespace IxneVia.Client.Core.RemoteConfiguration
{
    public class BrowserRule
    {
        public const string kHideAction = "hide";
        public string name { get; set; }
        public string action { get; set; }
        public string[] steps { get; set; }
    }
    public class GameBrowserRules
    {
        public BrowserRule[] rules { get; set; }
    }
    public class BrowserRuls
    {
        public Dictionary<int, GameBrowserRules> games { get; set; } 
    }
}

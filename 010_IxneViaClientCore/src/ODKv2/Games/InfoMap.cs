using System.Collections.Generic;

namespace IxneVia.Client.Core.ODKv2.Games
{
    /// <summary>
    /// Game or launcher info kept per category, then per key.
    /// </summary>
    public class InfoMap : Dictionary<string, Dictionary<string, string>>
    {
    }
}

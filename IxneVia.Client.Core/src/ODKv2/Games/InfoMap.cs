using System.Collections.Generic;

namespace IxneVia.Client.Core.ODKv2.Games
{
    /// <summary>
    /// Game or launcher info kept per category, then per key.
    /// </summary>
    public class InfoMap : Dictionary<string, Dictionary<string, string>>
    {
        public InfoMap()
        {
        }

        public InfoMap(ODKv2API.OdkV2GameEventsInfo i_Info)
        {
            Update(i_Info);
        }

        /// <summary>A copy: the categories are copied too, so the two maps change apart.</summary>
        public InfoMap(InfoMap i_Other)
        {
            Append(i_Other);
        }

        /// <summary>Sets one key of one category.</summary>
        public void Update(ODKv2API.OdkV2GameEventsInfo i_Info)
        {
            if (!TryGetValue(i_Info.category, out var category))
                this[i_Info.category] = category = new Dictionary<string, string>();
            category[i_Info.key] = i_Info.value;
        }

        /// <summary>Sets every key of the other map here.</summary>
        public void Append(InfoMap i_Other)
        {
            foreach (var category in i_Other)
                foreach (var item in category.Value)
                    Update(new ODKv2API.OdkV2GameEventsInfo { category = category.Key, key = item.Key, value = item.Value });
        }
    }
}

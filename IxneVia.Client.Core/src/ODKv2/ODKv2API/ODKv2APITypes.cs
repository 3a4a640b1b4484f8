using System;

namespace ODKv2API
{
    /// <summary>
    /// The storage roots of an app that the IO API reads and writes under.
    /// </summary>
    public enum StorageSpace
    {
        LocalAppData,
        Videos,
        Pictures,
        AppWithMediaFolderAccess,
        AppPublicWithMediaFolderAccess
    }

    /// <summary>
    /// Text encodings an app can ask for when writing files.
    /// </summary>
    public enum eEncoding
    {
        UTF8_NOBOM,
        UTF8_BOM,
        UTF16_LE_NOBOM,
        UTF16_LE_BOM,
        ASCII
    }

    public enum eWakeupType
    {
        file_system
    }

    /// <summary>
    /// A rule an app registers to be woken up; parameters depend on the type (file_system: a
    /// "path" to watch).
    /// </summary>
    public class WakeupOptions
    {
        public eWakeupType type { get; set; }
        public object parameters { get; set; }
    }

    /// <summary>
    /// One info update of a game (or launcher): the value of key in category, for a feature.
    /// </summary>
    public class OdkV2GameEventsInfo
    {
        public string feature { get; set; }
        public string category { get; set; }
        public string key { get; set; }
        public string value { get; set; }

        public override string ToString()
        {
            return $"{feature}.{category}.{key}={value}";
        }
    }
}

namespace ODKv2API
{
    /// <summary>The ids of the plans the user holds for the app.</summary>
    public class ActivePlansResult : JSFunctionBaseResult
    {
        public int[] plans { get; set; }
    }

    /// <summary>A plan the user holds for the app, with its details.</summary>
    public class DetailedActivePlan
    {
        public int PlanId { get; set; }
        public Ixnevia.Subscriptions.Model.SubscriptionState State { get; set; }
        public System.DateTime ExpiryDate { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public double Price { get; set; }
        public int PeriodMonths { get; set; }
    }

    public class DetailedActivePlansResult : JSFunctionBaseResult
    {
        public DetailedActivePlan[] plans { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.CommonUtils.Features
{
    /// <summary>
    /// Where a feature's state was set from. Command-line overrides win over remote ones, and
    /// both over the feature's default. OWOverrideT1T2 marks a feature whose default the client
    /// itself computes (e.g. from its command line).
    /// </summary>
    public enum FeatureOverrideType
    {
        NONE,
        REMOTE,
        COMMAND_LINE,
        OWOverrideT1T2
    }

    /// <summary>
    /// A named switch. Its state is the strongest override set for its name in FeatureList, else
    /// its default; it can be used as a bool.
    /// </summary>
    public sealed class Feature
    {
        public Feature(string i_Name, bool i_DefaultEnabled = false, FeatureOverrideType i_OverrideType = FeatureOverrideType.NONE)
        {
            Name = i_Name;
            DefaultEnabled = i_DefaultEnabled;
            OverrideType = i_OverrideType;
            FeatureList.Instance.Register(this);
        }

        public string Name { get; }

        public bool DefaultEnabled { get; }

        public FeatureOverrideType OverrideType { get; }

        public bool Enabled => FeatureList.Instance.GetOverride(Name) ?? DefaultEnabled;

        public static implicit operator bool(Feature i_Feature)
        {
            return i_Feature != null && i_Feature.Enabled;
        }

        public override string ToString()
        {
            return Name + "=" + Enabled;
        }
    }

    /// <summary>
    /// All features of the process and the overrides set for them by name (an override may
    /// arrive before the feature is created).
    /// </summary>
    public sealed class FeatureList
    {
        public static FeatureList Instance { get; } = new FeatureList();

        private readonly object m_Sync = new object();
        private readonly Dictionary<string, Feature> m_Features = new Dictionary<string, Feature>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<FeatureOverrideType, Dictionary<string, bool>> m_Overrides = new Dictionary<FeatureOverrideType, Dictionary<string, bool>>();

        private static readonly FeatureOverrideType[] k_Strength = { FeatureOverrideType.COMMAND_LINE, FeatureOverrideType.REMOTE };

        public IEnumerable<Feature> AllFeatures
        {
            get
            {
                lock (m_Sync)
                {
                    return m_Features.Values.ToList();
                }
            }
        }

        internal void Register(Feature i_Feature)
        {
            lock (m_Sync)
            {
                m_Features[i_Feature.Name] = i_Feature;
            }
        }

        internal bool? GetOverride(string i_Name)
        {
            lock (m_Sync)
            {
                foreach (FeatureOverrideType type in k_Strength)
                {
                    Dictionary<string, bool> overrides;
                    bool value;
                    if (m_Overrides.TryGetValue(type, out overrides) && overrides.TryGetValue(i_Name, out value))
                    {
                        return value;
                    }
                }
                return null;
            }
        }

        public void ClearOverrides(FeatureOverrideType i_Type)
        {
            lock (m_Sync)
            {
                m_Overrides.Remove(i_Type);
            }
        }

        public void InitializeFromRemote(string[] i_Enabled, string[] i_Disabled)
        {
            SetOverrides(FeatureOverrideType.REMOTE, i_Enabled, i_Disabled);
        }

        /// <summary>
        /// Comma-separated names from --enable-features and --disable-features; disabling wins.
        /// </summary>
        public void InitializeFromCommandLine(string i_Enabled, string i_Disabled)
        {
            SetOverrides(FeatureOverrideType.COMMAND_LINE, Split(i_Enabled), Split(i_Disabled));
        }

        private static string[] Split(string i_Names)
        {
            return (i_Names ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).Where(n => n.Length > 0).ToArray();
        }

        private void SetOverrides(FeatureOverrideType i_Type, IEnumerable<string> i_Enabled, IEnumerable<string> i_Disabled)
        {
            lock (m_Sync)
            {
                Dictionary<string, bool> overrides;
                if (!m_Overrides.TryGetValue(i_Type, out overrides))
                {
                    overrides = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                    m_Overrides[i_Type] = overrides;
                }
                foreach (string name in i_Enabled ?? Enumerable.Empty<string>())
                {
                    overrides[name] = true;
                }
                foreach (string name in i_Disabled ?? Enumerable.Empty<string>())
                {
                    overrides[name] = false;
                }
            }
        }
    }
}

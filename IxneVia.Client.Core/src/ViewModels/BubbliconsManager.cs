using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// Bubblicons are the unread counters shown on buttons: each service (a string key, mostly an
    /// eBubbliconServiceID name) is registered in a group and holds a count; a group's count is
    /// the sum of its services.
    /// </summary>
    public class BubbliconsManager
    {
        private readonly object m_Sync = new object();
        private readonly Dictionary<string, eBubbliconGroups> m_Groups = new Dictionary<string, eBubbliconGroups>();
        private readonly Dictionary<string, int> m_Values = new Dictionary<string, int>();

        /// <summary>
        /// Raised with the service key whenever a service's count changes.
        /// </summary>
        public event Action<string> ValueChanged;

        public void RegisterService(string i_ServiceName, eBubbliconGroups i_Group)
        {
            lock (m_Sync)
            {
                m_Groups[i_ServiceName] = i_Group;
                if (!m_Values.ContainsKey(i_ServiceName))
                {
                    m_Values[i_ServiceName] = 0;
                }
            }
        }

        public bool IsServiceRegistered(string i_ServiceName)
        {
            lock (m_Sync)
            {
                return m_Groups.ContainsKey(i_ServiceName);
            }
        }

        /// <summary>
        /// Sets a registered service's count (never below 0); an unregistered (or null) service is
        /// ignored.
        /// </summary>
        public void SetValue(string i_ServiceName, int i_Value)
        {
            lock (m_Sync)
            {
                if (i_ServiceName == null || !m_Groups.ContainsKey(i_ServiceName))
                {
                    return;
                }

                m_Values[i_ServiceName] = Math.Max(0, i_Value);
            }

            ValueChanged?.Invoke(i_ServiceName);
        }

        /// <summary>
        /// Adds to a registered service's count; a negative delta lowers it, never below 0.
        /// </summary>
        public void AddValue(string i_ServiceName, int i_Delta)
        {
            SetValue(i_ServiceName, GetValue(i_ServiceName) + i_Delta);
        }

        public int GetValue(string i_ServiceName)
        {
            lock (m_Sync)
            {
                int value;
                return i_ServiceName != null && m_Values.TryGetValue(i_ServiceName, out value) ? value : 0;
            }
        }

        /// <summary>
        /// The sum of the counts of the services registered in any of the given groups.
        /// </summary>
        public int GetGroupValue(eBubbliconGroups i_Groups)
        {
            lock (m_Sync)
            {
                return m_Groups.Where(pair => (pair.Value & i_Groups) != 0).Sum(pair => m_Values[pair.Key]);
            }
        }

        /// <summary>
        /// A snapshot of every registered service's bubblicon, by service key.
        /// </summary>
        public IDictionary<string, BubbliconData> BubbliconsData
        {
            get
            {
                lock (m_Sync)
                {
                    return m_Groups.ToDictionary(pair => pair.Key, pair => new BubbliconData(pair.Key, pair.Value, m_Values[pair.Key]));
                }
            }
        }

        /// <summary>
        /// The newsletter service of a partner's newsletter: its game's CABAL, RoM, WoT, Webzen or
        /// Aeria newsletter; another partner has no newsletter.
        /// </summary>
        public static eBubbliconServiceID ConvertPartnerIDToNewsletterBubbliconService(int i_PartnerID)
        {
            switch (i_PartnerID)
            {
                case CommonPartnerIDs.CABAL:
                case CommonPartnerIDs.EGCabal:
                    return eBubbliconServiceID.NewsletterMessages_CABAL;
                case CommonPartnerIDs.RunesOfMagicEU:
                case CommonPartnerIDs.RunesOfMagicUS:
                case CommonPartnerIDs.RunesOfMagicRU:
                    return eBubbliconServiceID.NewsletterMessages_RoM;
                case CommonPartnerIDs.WorldOfTanksEU:
                case CommonPartnerIDs.WorldOfTanksUS:
                case CommonPartnerIDs.WorldOfTanksRU:
                    return eBubbliconServiceID.NewsletterMessages_WoT;
                case CommonPartnerIDs.Webzen:
                case CommonPartnerIDs.WebzenAC:
                    return eBubbliconServiceID.NewsletterMessages_Webzen;
                case CommonPartnerIDs.Aeria:
                    return eBubbliconServiceID.NewsletterMessages_Aeria;
                default:
                    throw new ArgumentOutOfRangeException("i_PartnerID", i_PartnerID, "no newsletter for this partner");
            }
        }

        /// <summary>
        /// The chat-messages service key of a chat service, from its type name: SkypeService gives
        /// "ChatMessages_Skype". Null for a service with no such key.
        /// </summary>
        public static string ConvertChatServiceToBubbliconService(IChatService i_ChatService)
        {
            if (i_ChatService == null)
            {
                return null;
            }

            string name = i_ChatService.GetType().Name;
            if (name.EndsWith("Service", StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - "Service".Length);
            }

            eBubbliconServiceID serviceID;
            return Enum.TryParse("ChatMessages_" + name, out serviceID) ? serviceID.ToString() : null;
        }
    }

    /// <summary>
    /// One service's bubblicon: its key, its group and its count.
    /// </summary>
    public class BubbliconData
    {
        public BubbliconData(string i_ServiceName, eBubbliconGroups i_Group, int i_Value)
        {
            ServiceName = i_ServiceName;
            Group = i_Group;
            Value = i_Value;
        }

        public string ServiceName { get; private set; }
        public eBubbliconGroups Group { get; private set; }
        public int Value { get; private set; }
    }
}

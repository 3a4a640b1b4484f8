/*
 * Keeps an in-memory dictionary of promotion campaigns keyed by campaign id, loaded from the
 * persisted settings cache on construction and written back through saveCache. Callers report
 * cached ids and versions, then pass server results to RemoveCampaignsThatChanged, UpdateCampaigns
 * and UpdateMessages, which replace, drop or add campaigns and their messages.
 * GetCampaignsMessages and GetMessages expose only campaigns that pass their filter. Before each
 * save, unmet conditions that track a genre get a timestamp derived from the current genre counts.
 * UpdateMessages does not save by itself; Save or a later saving call persists its result.
 */
using IxneVia.Client.API;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// Mutable two-value holder; GetMessages uses it to return a campaign together with one of its
    /// messages.
    /// </summary>
    public class Pair<TA, TB>
    {
        public TA A { get; set; }
        public TB B { get; set; }
    }

    public class PromotionsCachingManager
    {
        /// <summary>
        /// Keyed by CampaignId; its values are exactly what saveCache persists.
        /// </summary>
        private Dictionary<String, PromotionsCampaignCacheData> m_Campaigns;

        private void loadCache()
        {
            // A null stored value yields an empty cache, so every other method can assume
            // m_Campaigns is non-null; ToDictionary throws if two stored campaigns share an id.
            if (SettingsBL.StaticCache.PromotionsData.Value != null)
            {
                m_Campaigns = SettingsBL.StaticCache.PromotionsData.Value.ToDictionary(camp => camp.Campaign.CampaignId);
            }
            else
            {
                m_Campaigns = new Dictionary<string, PromotionsCampaignCacheData>();
            }
        }

        private void saveCache()
        {
            IDictionary<string, int> gameGenreToCounts = LoginSession.Instance.GamesManager.GetGameGenresCounts();

            foreach (PromotionsUpdateCondition cond in GetAllConditions())
            {
                // Only unmet conditions that name a genre and have no timestamp yet (zero) are
                // filled in, so a timestamp once set is kept on later saves.
                if (!cond.ConditionMet && cond.MorePlayTimeForGenre != null && cond.GenreTimestampSec == 0)
                {
                    // Keys are unique, so at most one genre matches; for example a genre count of
                    // 3 gives GenreTimestampSec 180.
                    foreach (string genre in gameGenreToCounts.Keys)
                    {
                        if (genre == cond.MorePlayTimeForGenre)
                        {
                            cond.GenreTimestampSec = gameGenreToCounts[genre] * 60;
                        }
                    }
                }
            }

            // A new list built from the current values replaces the stored value; the SaveAsync
            // call that follows is not awaited here.
            SettingsBL.StaticCache.PromotionsData.Value = new List<PromotionsCampaignCacheData>(m_Campaigns.Values);

            SettingsBL.StaticCache.SaveAsync();
        }

        public PromotionsCachingManager()
        {
            loadCache();
        }

        public void GetCampaignIdsAndVersions(out String[] i_Ids, out String[] i_Versions)
        {
            // Both arrays come from enumerating the same unchanged dictionary, so index i in each
            // refers to the same campaign.
            i_Ids = m_Campaigns.Values.Select(camp => camp.Campaign.CampaignId).ToArray();
            i_Versions = m_Campaigns.Values.Select(camp => camp.Campaign.Version).ToArray();
        }

        public void RemoveCampaignsThatChanged(String[] i_Ids)
        {
            // Ids not in the cache are skipped, since Dictionary.Remove just returns false for
            // them.
            foreach (String id in i_Ids)
            {
                m_Campaigns.Remove(id);
            }

            saveCache();
        }

        public IEnumerable<PromotionsCampaignCacheData> GetCampaignsToIgnore()
        {
            // This reduces to: passes the filter, or has at least one unmet update condition; a
            // failing campaign with no conditions is not returned.
            return m_Campaigns.Values.Where(camp => camp.Campaign.PassesFilter || (!camp.Campaign.PassesFilter &&
                    camp.Campaign.UpdateConditions != null &&
                    camp.Campaign.UpdateConditions.Any(cond => !cond.ConditionMet)));
        }

        public void UpdateCampaigns(PromotionsCampaignData[] i_Campaigns, String[] i_CampaignsToIgnore)
        {
            // ToDictionary throws if the server array repeats a campaign id or the ignore list
            // repeats an id; the ignore dictionary is used only for key lookups.
            Dictionary<String, PromotionsCampaignData> updateCampaignsById = i_Campaigns.ToDictionary(camp => camp.CampaignId);
            Dictionary<String, String> campaignsToIgnore = i_CampaignsToIgnore.ToDictionary(camp => camp);

            // Keys are copied first because entries are removed inside the loop, which would break
            // a live enumeration of the dictionary.
            foreach (String id in m_Campaigns.Keys.ToArray())
            {
                PromotionsCampaignCacheData currentCachedCampaign = m_Campaigns[id];
                PromotionsCampaignData updatedCampaign;

                // A cached campaign missing from the update survives only if its id is in the
                // ignore list.
                if (!updateCampaignsById.TryGetValue(currentCachedCampaign.Campaign.CampaignId, out updatedCampaign))
                {
                    if (!campaignsToIgnore.ContainsKey(currentCachedCampaign.Campaign.CampaignId))
                    {
                        m_Campaigns.Remove(id);
                    }

                    continue;
                }

                if (updatedCampaign.CampaignStatus == ePromotionsCampaignStatus.Closed)
                {
                    m_Campaigns.Remove(id);
                    continue;
                }

                // The cached entry keeps its messages and only the campaign data is swapped,
                // unless the new data fails the filter, in which case its messages are cleared.
                currentCachedCampaign.Campaign = updatedCampaign;
                if (!updatedCampaign.PassesFilter)
                {
                    currentCachedCampaign.Messages = new PromotionsMessageData[0];
                }
            }

            // Campaigns new to the cache start with an empty message array; a closed one is not
            // taken in.
            foreach (String id in updateCampaignsById.Keys)
            {
                if (!m_Campaigns.ContainsKey(id) && updateCampaignsById[id].CampaignStatus != ePromotionsCampaignStatus.Closed)
                {
                    m_Campaigns.Add(id, new PromotionsCampaignCacheData() { Campaign = updateCampaignsById[id] });
                }
            }

            saveCache();
        }

        public Dictionary<String, PromotionsMessageData[]> GetCampaignsMessages()
        {
            // A null message array maps to an empty one, so callers can iterate the result without
            // a null check.
            return m_Campaigns.Values.Where(camp => camp.Campaign.PassesFilter).ToDictionary(camp => camp.Campaign.CampaignId, 
                camp => (camp.Messages == null) ? new PromotionsMessageData[0] : camp.Messages);
        }

        public void UpdateMessages(String i_CampaignId, PromotionsMessageData[] i_ResultMessages, String[] i_MessagesToIgnoreGroupId)
        {
            // The indexer throws KeyNotFoundException if the campaign is not cached.
            PromotionsCampaignCacheData campaignData = m_Campaigns[i_CampaignId];
            // Unlike i_ResultMessages, which is treated as empty when null, this array must not be
            // null, and duplicates in either array make ToDictionary throw.
            Dictionary<String, String> messagesToIgnore = i_MessagesToIgnoreGroupId.ToDictionary(msg => msg);
            Dictionary<String, PromotionsMessageData> updatedMessages = (i_ResultMessages == null) ? new Dictionary<String, PromotionsMessageData>() : 
                i_ResultMessages.ToDictionary(msg => msg.GroupMessageId);

            List<PromotionsMessageData> messages = new List<PromotionsMessageData>();

            // Cached messages are matched by GroupMessageId: an updated one replaces it in place,
            // an ignored one is kept, any other is dropped. Example: cached A, B, C with results
            // B, D and ignore C gives new B, C, then D appended below.
            foreach (PromotionsMessageData mess in campaignData.Messages)
            {
                if (updatedMessages.ContainsKey(mess.GroupMessageId))
                {
                    messages.Add(updatedMessages[mess.GroupMessageId]);
                }
                else if (messagesToIgnore.ContainsKey(mess.GroupMessageId))
                {
                    messages.Add(mess);
                }
            }

            // Results not placed in the first pass are appended after the kept messages.
            foreach (PromotionsMessageData message in updatedMessages.Values)
            {
                if (messages.Count(msg => msg.GroupMessageId == message.GroupMessageId) == 0)
                {
                    messages.Add(message);
                }
            }

            // Only memory changes here; nothing is persisted until Save or another saving method
            // runs.
            campaignData.Messages = messages.ToArray();
        }

        public IEnumerable<Pair<PromotionsCampaignCacheData, PromotionsMessageData>> GetMessages()
        {
            // Enumeration is lazy and reads m_Campaigns live, so adding or removing campaigns
            // while a caller is still iterating makes the next step throw.
            foreach (PromotionsCampaignCacheData camp in m_Campaigns.Values)
            {
                if (camp.Campaign.PassesFilter)
                {
                    foreach (PromotionsMessageData message in camp.Messages)
                    {
                        if (message.PassesFilter && !message.Viewed)
                        {
                            yield return new Pair<PromotionsCampaignCacheData, PromotionsMessageData>() { A = camp, B = message };
                        }
                    }
                }
            }
        }

        public IEnumerable<PromotionsUpdateCondition> GetAllConditions()
        {
            // Yields the live condition objects, campaign-level ones before per-message ones, so
            // fields set on them, as saveCache does, change the cached data.
            foreach (PromotionsCampaignCacheData cand in m_Campaigns.Values)
            {
                if (cand.Campaign.UpdateConditions != null)
                {
                    foreach (PromotionsUpdateCondition cond in cand.Campaign.UpdateConditions)
                    {
                        yield return cond;
                    }
                }

                foreach (PromotionsMessageData msg in cand.Messages)
                {
                    if (msg.UpdateConditions != null)
                    {
                        foreach (PromotionsUpdateCondition cond in msg.UpdateConditions)
                        {
                            yield return cond;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the message as viewed. We don't use the MessageData object directly because this object
        /// is dirty, because it was copied from dispacher to UI thread, and there is no guarantee
        /// that saving from the other thread saves the new state. So I've made here explecit lookup
        /// theat is done in the same thread.
        /// </summary>
        public void MarkMessageAsSeen(String i_MessageId)
        {
            // Matches on MessageId, not GroupMessageId; a duplicate within one campaign throws,
            // but the first campaign holding a match ends the search. An unknown id changes and
            // saves nothing.
            foreach (PromotionsCampaignCacheData campaign in m_Campaigns.Values)
            {
                PromotionsMessageData[] messages = campaign.Messages.Where(msg => msg.MessageId == i_MessageId).ToArray();

                if (messages.Length > 1)
                {
                    throw new Exception("Message with id '" + i_MessageId + "' appears twice");
                }

                if (messages.Length > 0)
                {
                    messages[0].Viewed = true;
                    Save();
                    return;
                }
            }
        }

        /// <summary>
        /// See notes at MarkMessageAsSeen
        /// </summary>
        public void MarkAsDisplayedBubblicon(String i_MessageId)
        {
            // Same lookup and duplicate rules as MarkMessageAsSeen; only DisplayedBubblicon is set
            // before saving.
            foreach (PromotionsCampaignCacheData campaign in m_Campaigns.Values)
            {
                PromotionsMessageData[] messages = campaign.Messages.Where(msg => msg.MessageId == i_MessageId).ToArray();

                if (messages.Length > 1)
                {
                    throw new Exception("Message with id '" + i_MessageId + "' appears twice");
                }

                if (messages.Length > 0)
                {
                    messages[0].DisplayedBubblicon = true;
                    Save();
                    return;
                }
            }
        }

        public void Save()
        {
            // Goes through saveCache, so genre timestamps are also filled in before persisting.
            saveCache();
        }
    }

    public class PromotionsCampaignCacheData
    {
        public PromotionsCampaignData Campaign;
        /// <summary>
        /// Starts as an empty array so a newly added campaign can be enumerated by GetMessages,
        /// GetAllConditions and the mark methods without a null check.
        /// </summary>
        public PromotionsMessageData[] Messages = new PromotionsMessageData[0];
    }
}

/*
 * Chat room that adds analytics reporting to the base constructor, so a report is made each time a
 * room object is built.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

namespace IxneVia.Client.BL.YahooMessengerAdapters
{
    public class YahooMessengerChatRoom : PurplizerChatRoomBase
    {
        public YahooMessengerChatRoom(PurplizerServiceBase i_Service, BOCDictionary<IChattable> i_Participants)
            : base(i_Service, i_Participants)
        {
            // Each construction adds 1 to the network-specific session counter, so every room
            // object created counts as one session.
            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.ChatStartSessionYahoo, 1);
            // Also reports the unique-session counters, passing the stored UniqueChatSessionYahoo
            // stats setting along with the total and start counters.
            LoginSession.Instance.IxneviaService.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.TotalChatSessionStarted, eIxneviaAnalytics.StartChatSession, eIxneviaAnalytics.UniqueChatSessionYahoo, SettingsBL.StaticStats.UniqueChatSessionYahoo);
            // Saves the stats settings through SaveAsync after both counters are sent.
            SettingsBL.StaticStats.SaveAsync();
        }
    }
}

/*
 * Chat room for the Ixnevia chat service that reports analytics each time a room is built. The
 * base class first takes the service and the participants. The constructor then sends a plain
 * chat-session counter and unique-user counters for day, week and month, passing the stored
 * UniqueChatSessionIWolf stat. Last, it saves the local stats asynchronously.
 */
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

namespace IxneVia.Client.BL.IxneviaChatAdapters
{
    public class IxneviaChatChatRoom : PurplizerChatRoomBase
    {
        public IxneviaChatChatRoom(PurplizerServiceBase i_Service,
            BOCDictionary<IxneVia.BL.Interfaces.ObjectModel.IChattable> i_Participants)
            : base(i_Service, i_Participants)
        {
            // analytic counters
            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.ChatSession);
            LoginSession.Instance.IxneviaService.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.UniqueUsersUsingChatToday,
                eIxneviaAnalytics.UniqueUsersUsingChatPerWeek,
                eIxneviaAnalytics.UniqueUsersUsingChatPerMonth,
                SettingsBL.StaticStats.UniqueChatSessionIWolf);
            SettingsBL.StaticStats.SaveAsync();
        }
    }
}

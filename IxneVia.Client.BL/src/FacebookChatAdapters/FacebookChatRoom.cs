/*
 * Chat room type for Facebook chat on the libpurple room base. It inherits the room key, typing
 * timeout and message sending from PurplizerChatRoomBase, and its constructor adds only analytics
 * reporting.
 */
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

namespace IxneVia.Client.BL.FacebookChatAdapters
{
    /// <summary>
    /// It declares no members; FacebookChatService creates it through CreateNewChatRoom.
    /// </summary>
    public class FacebookChatRoom : PurplizerChatRoomBase
    {
        /// <summary>
        /// The base constructor runs first, so the room key and typing timer already exist before
        /// any counter is sent.
        /// </summary>
        public FacebookChatRoom(PurplizerServiceBase i_Service, BOCDictionary<IChattable> i_Participants)
            : base(i_Service, i_Participants)
        {
            // Every new Facebook room counts one chat session, plus the staged unique counters
            // kept in the stats settings, which are then saved.
            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.chat_session_facebook, 1);
            LoginSession.Instance.IxneviaService.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.chat_session_facebook_unique_first_stage,
                                                           eIxneviaAnalytics.chat_session_facebook_unique_second_stage,
                                                           eIxneviaAnalytics.chat_session_facebook_unique_third_stage,
                                                           SettingsBL.StaticStats.UniqueChatSessionFacebook);
            // The save is started but not awaited, so the constructor can return before it
            // completes.
            SettingsBL.StaticStats.SaveAsync();
        }
    }
}

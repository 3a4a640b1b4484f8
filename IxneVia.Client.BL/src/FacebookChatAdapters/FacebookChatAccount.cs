/*
 * A contact on the Facebook chat service, built on the shared Purplizer account base and given one
 * default avatar from resources.
 */
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.Properties;
using IxneVia.Client.BL.Framework;

namespace IxneVia.Client.BL.FacebookChatAdapters
{
    public class FacebookChatAccount : PurplizerAccountBase
    {
        /// <summary>
        /// One image is loaded for the whole class, and each account wraps it in a new
        /// EfficientAvatar of its own.
        /// </summary>
        private static EfficientAvatar s_DefaultAvatar = new EfficientAvatar(Resources.FacebookDefaultAvatar);

        public FacebookChatAccount(FacebookChatService i_FacebookChatService, string i_AccountID)
            : base(i_FacebookChatService, i_AccountID, s_DefaultAvatar)
        {
        }
    }
}

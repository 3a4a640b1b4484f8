/*
 * Exposes the client's buddy collections and a notification for when a buddy starts playing. The
 * BuddiesFromOtherIMs dictionary is owned by this manager. The Skype contacts are not stored here;
 * they are read from the current login session each time they are requested.
 */
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.API;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.BL.Interfaces.DataStructures;
using System;
using System.IO.Pipes;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.BL.Interfaces;
using Ionic.Zip;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.BL.Managers
{
    public class BuddiesManager
    {
        /// <summary>
        /// Created with the manager and not reassigned in this class, so a reference taken from
        /// BuddiesFromOtherIMs keeps seeing later changes.
        /// </summary>
        private IxneVia.BL.Interfaces.DataStructures.BOCDictionary<ICSAccount> m_BuddiesFromOtherIMs = new BOCDictionary<ICSAccount>();
        public event EventHandler<BuddyCurrentlyPlayingEventArgs> BuddyStartedPlaying;

        /// <summary>
        /// Sends BuddyStartedPlaying with this manager as sender. The null check makes it a no-op
        /// when no handler is attached, instead of throwing.
        /// </summary>
        private void onBuddyStartedPlaying(BuddyCurrentlyPlayingEventArgs i_Args)
        {
            if (BuddyStartedPlaying != null)
            {
                BuddyStartedPlaying(this, i_Args);
            }
        }

        public ICSAccount this[string i_AccountID, string i_ServiceName]
        {
            get { return null; }
        }

        public ICSAccount this[string i_AccountID, IAccountService i_Service]
        {
            get { return null; }
        }

        public BOCDictionary<ICSAccount> BuddiesFromOtherIMs
        {
            get { return m_BuddiesFromOtherIMs; }
        }

        /// <summary>The Skype contacts, as the session's Skype service lists them; null without that service.</summary>
        public BOCDictionary<ICSAccount> SkypeBuddies
        {
            // Looked up on every access, so it follows whichever Skype service the session
            // currently holds.
            get { return LoginSession.Instance.SkypeService?.Buddies; }
        }
    }
}

/*
 * Binds to buddies through one of three sources and opens a chat with them in the chat window.
 * Invoke resolves the participants in priority order (a whole dictionary, then a single account,
 * then an account looked up by its string key) and queues ChatWithBuddies on the UI dispatcher.
 * ChatWithBuddies opens the chat window and decides, through canChat, whether there is anything to
 * show. ChatWithCurrent then either starts a room with the given buddies or selects the first
 * existing room. All chat state is read from and written to the LoginSession and
 * ApplicationDataManager singletons.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.Core.Data;


namespace IxneVia.Client.Core.Actions
{
    public class ActionChatWithBuddies : TriggerAction<FrameworkElement>
    {
        #region Actions DependencyProperties

        public static readonly DependencyProperty ChattableBuddiesProperty =
            DependencyProperty.Register("ChattableBuddies", typeof (BOCDictionary<ICSAccount>), typeof (ActionChatWithBuddies));

        public static readonly DependencyProperty ChattableBuddyProperty =
            DependencyProperty.Register("ChattableBuddy", typeof(ICSAccount), typeof(ActionChatWithBuddies), new PropertyMetadata(null));

        public static readonly DependencyProperty ChattableBuddyAsStringProperty =
            DependencyProperty.Register("ChattableBuddyAsString", typeof(string), typeof(ActionChatWithBuddies));
        #endregion

        public BOCDictionary<ICSAccount> ChattableBuddies
        {
            get { return (BOCDictionary<ICSAccount>)GetValue(ChattableBuddiesProperty); }
            set { SetValue(ChattableBuddiesProperty, value); }
        }

        public ICSAccount ChattableBuddy
        {
            get { return (ICSAccount)GetValue(ChattableBuddyProperty); }
            set { SetValue(ChattableBuddyProperty, value); }
        }

        public string ChattableBuddyAsString
        {
            get { return (string)GetValue(ChattableBuddyAsStringProperty); }
            set { SetValue(ChattableBuddyAsStringProperty, value); }
        }

        /// <summary>
        /// The argument is ignored by Invoke, so this overload resolves buddies from the bound
        /// properties exactly as a trigger would.
        /// </summary>
        public void InvokeManual()
        {
            Invoke(ChattableBuddies);
        }

        /// <summary>
        /// Skips the property-based resolution and uses the given dictionary directly; it may be
        /// called from any thread because ChatWithBuddies marshals itself onto the dispatcher.
        /// </summary>
        public void InvokeManual(BOCDictionary<ICSAccount> i_ChattableBuddies)
        {
            ChatWithBuddies(i_ChattableBuddies);
        }

        protected override void Invoke(object parameter)
        {
            BOCDictionary<ICSAccount> chattableBuddies = null;
            // Only the first non-null source is used, so a bound ChattableBuddies hides any
            // ChattableBuddy or ChattableBuddyAsString that is also set.
            if (ChattableBuddies != null)
            {
                chattableBuddies = ChattableBuddies;
            }
            else if (ChattableBuddy != null)
            {
                chattableBuddies = new BOCDictionary<ICSAccount>();
                chattableBuddies.Add(ChattableBuddy);
            }
            else if (ChattableBuddyAsString != null)
            {
                // If no account matches the string, chattableBuddies stays null and the chat
                // window still opens without starting a new room.
                var buddy = ((BuddiesAndChatServiceBase) LoginSession.Instance.IxneviaChatService).GetAccount(ChattableBuddyAsString);
                if (buddy != null)
                {
                    chattableBuddies = new BOCDictionary<ICSAccount>();
                    chattableBuddies.Add(buddy);
                }
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() => ChatWithBuddies(chattableBuddies)));
        }

        protected void ChatWithBuddies(BOCDictionary<ICSAccount> i_ChattableBuddies)
        {
            // When called off the UI thread, the method re-posts itself with the same argument and
            // returns, so the rest of the body always runs on the dispatcher thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => ChatWithBuddies(i_ChattableBuddies)));
                return;
            }
            
            try
            {
                // The window is opened before the canChat check, so it appears even when there is
                // no room and no buddy to chat with.
                WindowsManager.Instance.OpenWindow<WindowChat>();

                if (canChat(i_ChattableBuddies))
                {
                    ChatWithCurrent(i_ChattableBuddies);
                }
            }
            catch (Exception ex)
            {
                WindowErrorMsg.ShowUnexpectedError(null, ex, "ActionChatWithBuddy");
            }
        }

        private bool canChat(BOCDictionary<ICSAccount> i_ChattableBuddies)
        {
            // Returns false only when there are no rooms and no buddies; for example, 0 rooms with
            // a null dictionary gives false, while 2 rooms with a null dictionary gives true.
            if (LoginSession.Instance.ChatRoomsManager.ChatRooms.Count == 0)
                if (i_ChattableBuddies == null || i_ChattableBuddies.Count == 0)
                    return false;
            return true;
        }

        private void ChatWithCurrent(BOCDictionary<ICSAccount> i_ChattableBuddies)
        {
            if (i_ChattableBuddies != null && i_ChattableBuddies.Count != 0)
            {
                // OfType drops any account that does not implement IChattable, so the new room may
                // have fewer participants than the dictionary had.
                var chatRoomParticipants = new BOCDictionary<IChattable>(i_ChattableBuddies.OfType<IChattable>());
                LoginSession.Instance.ChatRoomsManager.ChatWith(chatRoomParticipants);
                // ChatWith is expected to leave the room it used as ActiveRoom, which is then
                // pushed to the chat view model.
                ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.ChatRoomVM.ActiveChatRoom = LoginSession.Instance.ChatRoomsManager.ActiveRoom;
            }
            else if ((LoginSession.Instance.ChatRoomsManager.ActiveRoom == null) && (LoginSession.Instance.ChatRoomsManager.ChatRooms.Count > 0))
            {
                ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.ChatRoomVM.ActiveChatRoom = LoginSession.Instance.ChatRoomsManager.ChatRooms[0];   
            }
  
        }
    }
}

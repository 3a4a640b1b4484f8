/*
 * Closes a bound chat room and drops it from the session's list of rooms when its button is
 * triggered.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;


namespace IxneVia.Client.Core.Actions
{
    public sealed class ActionCloseChatRoom : TriggerAction<Button>
    {
        #region Actions DependencyProperties

        public static readonly DependencyProperty ChattableBuddyProperty =
            DependencyProperty.Register("ChatRoom", typeof(IChatRoom), typeof(ActionCloseChatRoom), new PropertyMetadata(null));

        #endregion

        public IChatRoom ChatRoom
        {
            get { return (IChatRoom)GetValue(ChattableBuddyProperty); }
            set { SetValue(ChattableBuddyProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            // The room is closed before it is removed from the manager's list; there is no try
            // block, so a null ChatRoom or a failing Close propagates to the trigger and leaves
            // the list unchanged.
            ChatRoom.Close();
            LoginSession.Instance.ChatRoomsManager.ChatRooms.Remove(ChatRoom);
        }
    }

}

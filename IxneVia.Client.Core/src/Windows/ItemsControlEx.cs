using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using IxneVia.Client.Core.Utils;
using IxneVia.BL.Interfaces.ObjectModel;
using System.ComponentModel;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Adds logic to newly added messages - when messages are added for the first time, ChatView might be
    /// scrolled to the bottom, so we can't assume this is the case when receiving updates.
    /// </summary>
    public class ItemsControlEx : ItemsControl
    {
        /* We decided against implementing our solution as an Extender class since that would require
         * a lot of assumptions as to how ChatView does its magic. Also, it will bind our logic to one specific
         * ItemsControl/ScrollViewer relation, too, which does nobody any good. */

        public ItemsControlEx()
        {
            // The designer has no live items, so no generator hook is attached.
            if (UIHelper.IsInDesignTime)
                return;

            ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
        }

        void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            // Only additions are handled. Removals, resets and an empty list return early.
            if (UIHelper.IsInDesignTime || Items.Count == 0 || e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                return;

            // The newly added message is assumed to be the last item, so inserts elsewhere would
            // track the wrong message.
            IChatMessage newlyAddedChatMessage = Items[Items.Count - 1] as IChatMessage;
            bringMessageIntoViewIfNecessary(newlyAddedChatMessage);
            // Only the latest message is watched for edits, so text that keeps growing stays
            // scrolled into view.
            newlyAddedChatMessage.PropertyChanged += newlyAddedChatMessage_PropertyChanged;

            if (Items.Count > 1)
            {
                /* The last message is the newly added one and we're looking here for the one prior to it. */
                IChatMessage prevAddedChatMessage = Items[Items.Count - 2] as IChatMessage;
                // The previous message stops being watched, so at most one message is tracked at a
                // time.
                prevAddedChatMessage.PropertyChanged -= newlyAddedChatMessage_PropertyChanged;
            }
        }

        void newlyAddedChatMessage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IChatMessage chatMessage = (IChatMessage)sender;

            // A message is re-scrolled when its text changes or when it enters the Typing state.
            // Other property changes are ignored.
            if ((e.PropertyName == "Text") || 
                (e.PropertyName == "TypingState" && chatMessage.TypingState == eTypingState.Typing))
            {
                bringMessageIntoViewIfNecessary(chatMessage);
            }
        }

        /// <summary>
        /// Brings messages into view except when user scrolled away from bottom...
        /// </summary>
        private void bringMessageIntoViewIfNecessary(IChatMessage chatMessage)
        {
            // The user's own messages always scroll into view. Messages from others scroll only
            // when the view is already at the bottom.
            if (isParentScrollViewerAtBottom() || chatMessage.Sender == chatMessage.ChatRoom.ChatService.ChattableLoggedInUser)
            {
                this.BringItemIntoView(chatMessage);
            }
        }

        private bool isParentScrollViewerAtBottom()
        {
            ScrollViewer parent = Parent as ScrollViewer;

            // Without a ScrollViewer as the direct parent, this counts as not at the bottom, so
            // messages from others never auto-scroll.
            if (parent == null)
                return false;

            // This is an exact comparison, so being even a fraction of a pixel above the bottom
            // counts as scrolled away.
            return parent.VerticalOffset == parent.ScrollableHeight;
        }
    }
}

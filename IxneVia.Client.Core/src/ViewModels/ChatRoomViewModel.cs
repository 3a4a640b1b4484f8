using System;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Data;
using System.Collections.Specialized;
using IxneVia.Client.Core.Windows;
using System.Windows.Interop;
using IxneVia.BL.Interfaces.EventArgs;
using System.Media;
using System.Threading;

using System.Windows.Shell;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Lists chat rooms, keeps the manager's active room and window state in sync, and flashes the
    /// taskbar button and plays a sound on new messages.
    /// </summary>
    public sealed class ChatRoomViewModel : BaseWindowViewModel
    {
        //-----------Members
        private static readonly Type s_thisType = typeof(ChatRoomViewModel);


        //
        //Dependency Properties

        //The progress state shown on the taskbar button of the window this view model is assigned to
        public static readonly DependencyProperty ProgressStateIndicatorProperty = DependencyProperty.Register("ProgressStateIndicator", typeof(TaskbarItemProgressState), s_thisType);


        //Data Properties
        public static readonly DependencyProperty CharRoomsProperty = DependencyProperty.Register("ChatRooms", typeof(ICollectionView), s_thisType, new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty WindowCaptionProperty = DependencyProperty.Register("WindowCaption", typeof(string), s_thisType, new FrameworkPropertyMetadata("Chat Window"));
        
        /// <summary>
        /// Changing the active room in the view is pushed to ChatRoomsManager through the callback.
        /// </summary>
        public static readonly DependencyProperty ActiveChatRoomProperty = DependencyProperty.Register("ActiveChatRoom", typeof(IChatRoom), s_thisType, new FrameworkPropertyMetadata(null, new PropertyChangedCallback(ActiveChatRoomCahanged)));

        private SoundPlayer m_NewChatMessageSound;

        //-----------Ctor
        public ChatRoomViewModel()
            : base("WindowChat", true)
        {
            // Skipped in the designer, where the login session and managers are not available.
            if (!Core.Utils.UIHelper.IsInDesignTime)
            {
                this.ChatRooms = new ListCollectionView(this.ChatRoomsManager.ChatRooms);

                this.executeBubbliconsManagerLogic();

                // Rooms that exist before this subscription get no message handlers attached.
                this.ChatRoomsManager.ChatRooms.CollectionChanged += this.ChatRooms_CollectionChanged;

                ProgressStateIndicator = TaskbarItemProgressState.None;
            }

            CloseWindowSequence = eCloseWindowSequence.Close;
        }

        public TaskbarItemProgressState ProgressStateIndicator
        {
            get 
            {
                return (TaskbarItemProgressState)GetValue(ProgressStateIndicatorProperty);
            }

            set 
            {
                SetValue(ProgressStateIndicatorProperty, value);    
            }
        }
        
        public ICollectionView ChatRooms
        {
            get
            {
                return (ICollectionView)GetValue(CharRoomsProperty);
            }
            set
            {
                SetValue(CharRoomsProperty, value);
            }
        }
        
        public string WindowCaption
        {
            get
            {
                return (string)GetValue(WindowCaptionProperty);
            }
            set
            {
                SetValue(WindowCaptionProperty, value);
            }
        }

		public IChatRoom ActiveChatRoom
        {
			get { return (IChatRoom)GetValue(ActiveChatRoomProperty); }
			set { SetValue(ActiveChatRoomProperty, value); }
		}

		private static void ActiveChatRoomCahanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
			((ChatRoomViewModel)o).ChatRoomsManager.ActiveRoom = (IChatRoom)args.NewValue;
		}

        //-----------Methods
        public void HandleWindowVisibilityChanged(bool i_IsVisible)
        {
            this.ChatRoomsManager.IsChatWindowOpen = i_IsVisible;
        }

        public void HandleWindowFocusChanged(bool i_IsFocused)
        {
            this.ChatRoomsManager.IsChatWindowFocused = i_IsFocused;
        }
      

        #region Private Properties
        private ChatRoomsManager ChatRoomsManager
        {
            get
            {
                return LoginSession.Instance.ChatRoomsManager;
            }
        }

        private BubbliconsManager BubbliconsManager
        {
            get
            {
                return ApplicationDataManager.Instance.ApplicationModel.BubbliconsManager;
            }
        }
        #endregion

        private void executeBubbliconsManagerLogic()
        {
            this.BubbliconsManager.RegisterService(eBubbliconServiceID.Mail.ToString(), eBubbliconGroups.ChatRooms);
            this.BubbliconsManager.RegisterService(eBubbliconServiceID.VoiceMessages.ToString(), eBubbliconGroups.ChatRooms);
            this.BubbliconsManager.RegisterService(eBubbliconServiceID.Contacts.ToString(), eBubbliconGroups.ChatRooms);
            this.BubbliconsManager.RegisterService(eBubbliconServiceID.FriendRequests.ToString(), eBubbliconGroups.ChatRooms);

            this.BubbliconsManager.RegisterService(eBubbliconServiceID.Xp.ToString(), eBubbliconGroups.ChatRooms);
            this.BubbliconsManager.RegisterService(eBubbliconServiceID.Level.ToString(), eBubbliconGroups.ChatRooms);

            this.BubbliconsManager.RegisterService(eBubbliconServiceID.SkypeChats.ToString(), eBubbliconGroups.ChatRooms);
            this.BubbliconsManager.RegisterService(eBubbliconServiceID.VentriloChats.ToString(), eBubbliconGroups.ChatRooms);


            m_NewChatMessageSound = new SoundPlayer(Core.Properties.Resources.Pop);
            m_NewChatMessageSound.LoadAsync();
        }

        private void ChatRooms_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var chatRoom = e.NewItems[0] as IChatRoom;

                // Only the first new item is handled, so multi-item adds subscribe only one room.
                chatRoom.NumberOfNewMessagesChanged += this.chatRoom_NumberOfNewMessagesChanged;
                chatRoom.MessageReceived += this.chatRoom_MessageReceived;
                
                //If the window is open and the user just got a new chat room - select it
                if( WindowsManager.Instance.GetWindowInstance<WindowChat>().Visibility == Visibility.Visible 
                    && e.NewStartingIndex == 0 )
                {
                    this.ActiveChatRoom = chatRoom;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var chatRoom = e.OldItems[0] as IChatRoom;

                // MessageReceived is not unsubscribed here, so removed rooms can still flash the
                // taskbar.
                chatRoom.NumberOfNewMessagesChanged -= this.chatRoom_NumberOfNewMessagesChanged;
            }
        }

        private void chatRoom_MessageReceived(object sender, ChatMessageEventArgs e)
        {
            // The first message after idle only sets Paused; later ones run the blink sequence.
            if (ProgressStateIndicator == TaskbarItemProgressState.None)
            {
                ProgressStateIndicator = TaskbarItemProgressState.Paused;

                return;
            }

            ProgressStateIndicator = TaskbarItemProgressState.None;

            // Runs on a pool thread so the sleeps do not block the UI; each state change is
            // marshalled back through the Dispatcher. Sequence: None, 250 ms, Paused, 200 ms,
            // None, 250 ms, Paused.
            Action animation = () =>
            {
                System.Threading.Thread.Sleep(250);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressStateIndicator = TaskbarItemProgressState.Paused;
                    new Action(() =>
                    {
                        System.Threading.Thread.Sleep(200);
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ProgressStateIndicator = TaskbarItemProgressState.None;
                            new Action(() =>
                            {
                                System.Threading.Thread.Sleep(250);
                                this.Dispatcher.BeginInvoke(new Action(() => ProgressStateIndicator = TaskbarItemProgressState.Paused));
                            }).BeginInvoke(null, null);
                        }));
                    }).BeginInvoke(null, null);
                }));
            };

            animation.BeginInvoke(null, null);
        }

        private void chatRoom_NumberOfNewMessagesChanged(object sender, ChatRoomEventArgs e)
        {
            var chatRoom = sender as IChatRoom;
            // Delta of the unread count, e.g. 3 to 5 adds 2 and 5 to 0 subtracts 5 from the
            // bubblicon.
            var numberOfMessagesChanged = e.NewValue - e.OldValue;

            BubbliconsManager.AddValue(Managers.BubbliconsManager.ConvertChatServiceToBubbliconService(chatRoom.ChatService), numberOfMessagesChanged);

            bool shouldPlayNotificationSound = (bool)(CommonUtils.SharedFramework.SettingsProperty<bool>)Client.BL.Framework.Settings.SettingsBL.StaticGeneral.NotificationsSettingsPage_PlayBubliconSound;
            // Skype rooms never play the sound; a sound playing returns early and leaves the
            // taskbar state unchanged.
            if (shouldPlayNotificationSound && 
                numberOfMessagesChanged > 0 &&
                !(chatRoom is Client.BL.SkypeAdapters.SkypeChatRoom) )
            {
                m_NewChatMessageSound.Play();
                return;
            }

            // Reached when no sound plays, including when the unread count drops, which clears the
            // taskbar indicator.
            ProgressStateIndicator = TaskbarItemProgressState.None;
        }
    }
}

/*
 * Provides a default account object that concrete account adapters can build on. It holds the
 * owning account service, an account ID and an avatar, and answers status and buddy queries with
 * fixed defaults: offline, friend, no mood text and no pending authorization. Identity comes from
 * Key, which is the account ID by default, and GetHashCode, Equals and the == and != operators all
 * compare keys, so two instances with the same ID count as equal. Change notifications go through
 * OnPropertyChanged, which runs each handler on its target's dispatcher thread when needed and
 * then refreshes the attached CollectionView if the view contains this object.
 */
using System;
using System.Linq;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.ObjectModel;
using System.ComponentModel;
using IxneVia.BL.Interfaces.DataStructures;

namespace IxneVia.BL.Interfaces.BaseAdapters
{
    public class CSAccountAdapterBase : IBuddy
    {
        #region Members

        protected IAccountService m_CommunityService;
        protected string m_AccountID;
        protected IAvatar m_Avatar;

        #endregion // Members

        #region C'tor

        public CSAccountAdapterBase( IAccountService i_Service )
        {
            m_CommunityService = i_Service;

            // A generated ID of "BuddyAdapterBase_" plus a new GUID gives every instance its own
            // key, so two objects built this way never compare equal.
            m_AccountID = "BuddyAdapterBase_" + Guid.NewGuid().ToString();
        }

        public CSAccountAdapterBase(IAccountService i_Service, string i_AccountID)
        {
            m_CommunityService = i_Service;
            // The supplied ID becomes the Key, so it must not be null, because GetHashCode and
            // Equals call methods on the key. Two instances built with the same ID are equal and
            // hash alike.
            m_AccountID = i_AccountID;
        }

        #endregion // C'tor
        #region Properties

        public virtual IAvatar Avatar
        {
            get
            {
                // This stays null unless a derived class assigns m_Avatar.
                return m_Avatar;
            }
        }

        public IAccountService Service
        {
            get
            {
                return m_CommunityService;
            }
        }

        /// <summary>
        /// Gets an internal account ID (unique across all services)
        /// </summary>
        public virtual string AccountID
        {
            get
            {
                return m_AccountID;
            }
        }


        public virtual string DisplayName
        {
            get
            {
                // The display name falls back to the account ID, and the setter discards the
                // value, so ToString also returns the ID unless a derived class overrides this.
                return m_AccountID;
            }
            set
            {

            }
        }


        public virtual eOnlineStatus OnlineStatus
        {
            get
            {
                // The base status is fixed at Offline, so IsOffline is true and IsInGame is false
                // until a derived class overrides OnlineStatus.
                return eOnlineStatus.Offline;
            }
            protected set
            {

            }
        }

        public DateTime? ProfileUpdateTime
        {
            get;
            set;
        }


        public bool IsOffline
        {
            get
            {
                // Reading the virtual OnlineStatus means that IsOffline and IsInGame follow any
                // override.
                return OnlineStatus == eOnlineStatus.Offline;
            }
        }


        public bool IsInGame
        {
            get
            {
                return OnlineStatus == eOnlineStatus.InGame;
            }
        }


        public virtual void OnlineStatusChanged()
        {
            // Derived classes call this after their status changes so that bindings read
            // OnlineStatus again. It goes through the same dispatcher-aware path as other
            // notifications.
            OnPropertyChanged(new PropertyChangedEventArgs("OnlineStatus"));
        }

        public virtual string MoodText
        {
            get
            {
                return null;
            }
            set
            {

            }
        }
        #endregion // Properties

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners that this account informaiton has been changed
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscribers the method returns early, so the CollectionView is not refreshed
            // either.
            if (PropertyChanged == null)
            {
                return;
            }

            // Each subscriber is routed on its own, because different handlers may belong to
            // objects that live on different dispatcher threads.
            Delegate[] delegates = PropertyChanged.GetInvocationList();
            foreach (Delegate del in delegates)
            {
                PropertyChangedEventHandler handler = (PropertyChangedEventHandler)del;
                System.Windows.Threading.DispatcherObject dispatcherObj = handler.Target as System.Windows.Threading.DispatcherObject;
                // A handler whose Target is a DispatcherObject on another thread is run there with
                // a synchronous Invoke at DataBind priority, so the caller waits until it
                // finishes. Static handlers have a null Target and run inline.
                if (dispatcherObj != null && dispatcherObj.CheckAccess() == false)
                {
                    dispatcherObj.Dispatcher.Invoke(
                        System.Windows.Threading.DispatcherPriority.DataBind, handler, this, e);
                    
                    // Invoke the collection view refresh in the target object dispatcher 
                    // as it will help the UI to not crash coz of diff threads refreshing the CollectionView concurrently.
                    dispatcherObj.Dispatcher.Invoke(() =>
                    {
                        // The refresh runs once per handler, so three subscribers cause three
                        // refreshes for one notification.
                        var uniqListableObj = this as IUniqueListableObject;
                        if (uniqListableObj != null)
                        {
                            //Refresh the view as it could be filtered
                            if (uniqListableObj.CollectionView != null && uniqListableObj.CollectionView.Contains(this))
                            {
                                // Refresh runs filtering and sorting again, so a changed status
                                // can move the item or hide it. Views that do not contain this
                                // object are skipped.
                                uniqListableObj.CollectionView.Refresh();
                            }
                        }
                    });
                }
                else
                {
                    // Invoke in the current object's thread (which should be the one running the target obj)
                    handler(this, e);

                    //Refresh the view as it could be filtered
                    var uniqListableObj = this as IUniqueListableObject;
                    if (uniqListableObj != null)
                    {
                        if (uniqListableObj.CollectionView != null && uniqListableObj.CollectionView.Contains(this))
                        {
                            uniqListableObj.CollectionView.Refresh();
                        }
                    }
                }
            }
        }

        #endregion //INotifyPropertyChanged

        public override string ToString()
        {
            return DisplayName;
        }


        #region IUniqueListableObject implementation

        public ICollectionView CollectionView
        {
            get
            {
                return m_CollectionView;
            }
            set
            {
                m_CollectionView = value;
            }
        }

        public override int GetHashCode()
        {
            // The hash comes from Key, which keeps it consistent with Equals.
            return Key.GetHashCode();
        }

        public virtual object Key
        {
            // Overriding Key changes both equality and hashing together.
            get { return AccountID; }
        }

        public override bool Equals(object obj)
        {
            bool retVal = false;

            // Any ICSAccount can match, not just this class. For example, two adapters built with
            // ID "A" are equal, while null or an object that is not an ICSAccount gives false.
            ICSAccount compareObj = obj as ICSAccount;
            retVal = ReferenceEquals(compareObj, null) == false;
            if (retVal == true)
            {
                retVal = compareObj.Key.Equals(((IUniqueObject)this).Key);
            }

            return retVal;
        }

        public static bool operator !=(CSAccountAdapterBase i_This, CSAccountAdapterBase i_Other)
        {
            return !(i_This == i_Other);
        }

        public static bool operator ==(CSAccountAdapterBase i_This, CSAccountAdapterBase i_Other)
        {
            // Both operands null gives true, a null left operand with a non-null right gives
            // false, and a non-null left operand defers to Equals. So "a == null" is false for an
            // existing instance.
            bool bAreBothNull = ReferenceEquals(i_This, null) && ReferenceEquals(i_Other, null);
            bool retVal = bAreBothNull;
            if (bAreBothNull == false && ReferenceEquals(i_This, null) == false)
            {
                retVal = i_This.Equals(i_Other);
            }


            return retVal;
        }
        #endregion //IUniqueListableObject

        #region IBuddy implementation
        IBuddiesService IBuddy.BuddiesService
        {
            get
            {
                // This yields null when the service does not also implement IBuddiesService.
                return m_CommunityService as IBuddiesService;
            }
        }

        /// <summary>
        /// This is the storage behind the CollectionView property, which OnPropertyChanged reads to
        /// refresh the view.
        /// </summary>
        public ICollectionView m_CollectionView;
        #endregion //IBuddy implementation

        #region IBuddy implementation

        public virtual string ReceivedAuthRequest { get { return null; } }
        public virtual eBuddyStatus BuddyStatus
        {
            get
            {
                // Every base instance reports Friend, and the setter ignores assignments.
                return eBuddyStatus.Friend;
            }
            set { }
        }

        /// <summary>
        /// True if this buddy is currently waiting for authorization (i.e. present in the "Awaiting Authorization" group)
        /// </summary>
        public virtual bool PendingAuthorization
        {
            get
            {
                return false;
            }

            set
            {

            }
        }
        
        
        #endregion //IBuddy implementation
    }
}

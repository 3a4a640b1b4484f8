/*
 * Tracks whether the machine can reach the internet by pinging a fixed host on a timer, and raises
 * events when that changes. The timer starts in the constructor and is stopped by Dispose. Each
 * tick runs ConnectionTest, which stops the timer while it pings and reschedules it afterwards.
 * IsConnectedToTheInternet raises its change event through the action queue, while
 * TryingToReconnect raises its own event on the setter's thread. TryReconnect lets callers force a
 * test while offline.
 */
using System;
using System.Net.NetworkInformation;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Managers
{
    public class InternetConnectionChangedEventArgs : EventArgs
    {
        public bool ConnectedToTheInternet { get; set; }
    }

    public class InternetConnectionManager : IDisposable
    {
        #region Private Members

        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        public const string k_GoogleUrl = "www.google.com";
        private readonly ExtendedTimer m_CheckConnectionTimer;
        private readonly ActionQueue m_Actions;
        private bool m_TryingToReconnect;

        #endregion (Private Members)

        #region Events

        public event EventHandler<InternetConnectionChangedEventArgs> InternetConnectionChanged;
        private void OnInternetConnectionChanged(InternetConnectionChangedEventArgs i_EventArgs)
        {
            if (InternetConnectionChanged != null)
            {
                InternetConnectionChanged(this, i_EventArgs);
            }
        }

        public event EventHandler TryingToReconnectChanged;

        private void OnTryingToReconnectChanged(EventArgs i_EventArgs)
        {
            if (TryingToReconnectChanged != null)
            {
                TryingToReconnectChanged(this, i_EventArgs);
            }
        }

        #endregion //(Events)

        #region Members

        /// <summary>
        /// Starts true, so the first failed ping raises InternetConnectionChanged while a first
        /// successful one raises nothing.
        /// </summary>
        private bool m_IsConnectedToTheInternet = true;

        #endregion (Members)

        #region Constructor

        public InternetConnectionManager(ISynchronizationContext i_SyncContext)
        {
            m_Actions = new ActionQueue(i_SyncContext, typeof (InternetConnectionManager).Name, false);
            // Fires every 2000 ms with reentrancy allowed; the lock in ConnectionTest keeps pings
            // from overlapping.
            m_CheckConnectionTimer = new ExtendedTimer
            {
                AllowReentrant = true,
                IntervalMilli = 2000,
                OnTimer = (sender, e) => CheckConnectivity()
            };
            m_CheckConnectionTimer.StartNow();
        }

        public void Dispose()
        {
            m_CheckConnectionTimer.Stop();
        }

        #endregion (Constructor)
        
        #region Functions
        
        #region IsConnectedToTheInternet

        public bool IsConnectedToTheInternet
        {
            get { return m_IsConnectedToTheInternet; }
            // Only a real change logs and queues the event. The queued lambda reads the field when
            // it runs, so if the value flips again before then, handlers see the newest value.
            set
            {
                if (m_IsConnectedToTheInternet == value) return;

                m_IsConnectedToTheInternet = value;
                s_Logger.LogInfo("Connected to the internet: " + m_IsConnectedToTheInternet);

                m_Actions.RegisterSyncAction(() => OnInternetConnectionChanged(new InternetConnectionChangedEventArgs
                                                                            {
                                                                                ConnectedToTheInternet =
                                                                                    m_IsConnectedToTheInternet
                                                                            }));
            }
        }
        #endregion (IsConnectedToTheInternet)

        #region TryingToReconnect

        public bool TryingToReconnect
        {
            get { return m_TryingToReconnect; }
            // Unlike IsConnectedToTheInternet, this raises its event directly on the setter's
            // thread rather than through the queue.
            set
            {

                if (m_TryingToReconnect == value) return;

                m_TryingToReconnect = value;
                OnTryingToReconnectChanged(EventArgs.Empty);
            }
        }

        #endregion //(TryingToReconnect)

        /// <summary>
        /// Does nothing while connected. Otherwise it flags the retry and runs one ping; success
        /// marks the connection up, and failure leaves it down.
        /// </summary>
        public void TryReconnect()
        {
            if (IsConnectedToTheInternet) return;

            TryingToReconnect = true;

            if (ConnectionTest(k_GoogleUrl))
            {
                IsConnectedToTheInternet = true;
            }
        }

        private bool ConnectionTest(string i_Url)
        {
            bool retVal = false;

            // Locking on the timer serializes tests from the timer and from TryReconnect. The
            // timer is stopped during the ping and restarted 3000 ms later, whatever the result.
            lock(m_CheckConnectionTimer)
            {
				m_CheckConnectionTimer.Stop();
				// Any exception from the ping, such as an unresolved host, is swallowed and counts
				// as offline, the same as a reply that is not Success.
				try
				{
					using(var ping = new Ping())
					{
						var reply = ping.Send(i_Url);
						if (reply != null && reply.Status == IPStatus.Success)
						{
							retVal = true;
						}
					}
				}
				catch {  }
            }
            m_CheckConnectionTimer.StartIn(3000);

            return retVal;
        }

        #region CheckConnectivity

        public delegate void AsyncAction();

        private void CheckConnectivity()
        {
            // Invoke runs the delegate synchronously on the thread that raised OnTimer, so each
            // tick waits for its ping to finish.
            new AsyncAction(() =>
                                {
                                    IsConnectedToTheInternet = ConnectionTest(k_GoogleUrl);
                                }).Invoke();
        }

        #endregion //(CheckConnectivity)

        #endregion //(Functions)
    }
}

using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.Windows.Threading;

namespace IxneVia.Client.Core.Utils
{

    /// <summary>
    /// used in order to assure that an action will not begin execution unless enough time has elapsed since a certain
    /// reference point. (Price story error page and changing to an actual game mode).
    /// </summary>
    public class MinimumTimeEnforcer
    {
        private readonly TimeSpan m_MinimumTime;
        private TimingToken m_TimeReferencePoint = null;
        //timer for the case the timeout isn't over.
        private DispatcherTimer m_Timer = null;
        //action to be timed
        private Action m_ActionToBeTimed = null;
        private bool m_IsExecutionRequestPending = false;


        
        /// <summary>
        /// The DispatcherTimer belongs to the constructing thread's dispatcher, so a delayed action
        /// runs on that thread.
        /// </summary>
        public MinimumTimeEnforcer(TimeSpan i_MinimumTime)
        {
            m_MinimumTime = i_MinimumTime;
            m_Timer = new DispatcherTimer();
            m_Timer.Tick += this.m_Timer_Tick;
        }

        /// <summary>
        /// The code that is executed after the wait period is over.
        /// </summary>
        private void onTimeBlockageRemoved()
        {
            if (m_ActionToBeTimed != null)
            {
                m_ActionToBeTimed();
            }
        }

        /// <summary>
        /// set the current time as the refernece point.
        /// </summary>
        public void SetCurrentTimeAsReferencePoint()
        {
            m_TimeReferencePoint = LoginSession.Instance.TimingManager.CurrentTime;
        }

        /// <summary>
        /// check wether minimum time has elapsed from the last time we stored
        /// a reference point.
        /// </summary>
        public bool IsMinimumTimeElapsed
        {
            get
            {
                bool result = false;
                if (m_TimeReferencePoint != null)
                {
                    // The comparison is strictly greater, so exactly the minimum still counts as
                    // not elapsed. The result is false until a reference point is set.
                    result = (LoginSession.Instance.TimingManager.CurrentTime - m_TimeReferencePoint) > m_MinimumTime;
                }
                return result;
            }
        }

        public bool IsExecutionRequestPending
        {
            get
            {
                return m_IsExecutionRequestPending;
            }
        }

        /// <summary>
        /// execute an action after making sure sufficient time has elapsed.
        /// </summary>
        /// <param name="i_ActionToBeTimed">the action whose execution we want to be timed.</param>
        public void executeTimedAction(Action i_ActionToBeTimed)
        {
            if (m_TimeReferencePoint == null)
            {
                throw new InvalidOperationException("SetCurrentTimeAsReferencePoint() must be called before calling executeTimedAction().");
            }

            if (i_ActionToBeTimed == null)
            {
                throw new ArgumentNullException("ActionToBeTimed cannot be null.");
            }

            if (IsExecutionRequestPending)
            {
                throw new InvalidOperationException("A pending execution request already exists. Only one pending request is allowed.");
            }
            
            m_ActionToBeTimed = i_ActionToBeTimed;

            //minimum time has elapsed since reference point - just run the action.
            if (IsMinimumTimeElapsed)
            {
                // The action runs synchronously here and the pending flag is never set.
                onTimeBlockageRemoved();
            }
            else
            {
                m_IsExecutionRequestPending = true;
                // Remaining wait is reference plus minimum minus now. For example, with a minimum
                // of 3s, a reference at 10s and now at 11.2s, the interval is 1.8s. It is never
                // negative here because the minimum has not elapsed.
                m_Timer.Interval = m_TimeReferencePoint - LoginSession.Instance.TimingManager.CurrentTime + m_MinimumTime;
                m_Timer.Start();
            }
        }

        #region Event Handlers

        void m_Timer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so the action fires once. The pending flag is cleared
            // only after the action returns, so calling executeTimedAction from inside the action
            // throws.
            m_Timer.Stop();
            onTimeBlockageRemoved();
            m_IsExecutionRequestPending = false;
        }

        #endregion

        public void DisposePendingAction()
        {
            m_Timer.Stop();
            m_IsExecutionRequestPending = false;
            m_ActionToBeTimed = null;
        }

        /// <summary>
        /// Unlike DisposePendingAction, this keeps the stored action referenced.
        /// </summary>
        public void StopPendingAction()
        {
            m_Timer.Stop();
            m_IsExecutionRequestPending = false;
        }
    }

}

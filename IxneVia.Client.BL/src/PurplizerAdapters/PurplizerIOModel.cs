/*
 * Holds a service state value for a PurplizerIOService and tells subscribers when it changes.
 * Every read and every write of State first calls the service's CheckSync. The setter is internal.
 * A real change is logged and raises StateChanged, while setting the same value does nothing. The
 * state starts as Unknown.
 */
using System;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.PurplizerAdapters
{
    public class PurplizerIOModel
    {
        private readonly static ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Used here only for its CheckSync calls.
        /// </summary>
        private PurplizerIOService m_Service;
        private EventHandler m_StateChanged;
        private ePurplizerServiceProceeState m_State;

        public PurplizerIOModel(PurplizerIOService i_Service)
        {
            m_Service = i_Service;
            m_State = ePurplizerServiceProceeState.Unknown;
        }

        /// <summary>
        /// Uses the same compare-exchange retry for add and remove as the wrapper's events.
        /// </summary>
        public event EventHandler StateChanged
        {
            add
            {
                EventHandler i_WaitHandler;
                EventHandler i_ObjCopy;
                do
                {
                    i_WaitHandler = this.m_StateChanged;
                    i_ObjCopy = (EventHandler)System.Delegate.Combine(i_WaitHandler, value);
                }
                while (i_WaitHandler != System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_StateChanged, i_ObjCopy, i_WaitHandler));
            }
            remove
            {
                EventHandler i_WaitHandler;
                EventHandler i_ObjCopy;
                do
                {
                    i_WaitHandler = this.m_StateChanged;
                    i_ObjCopy = (EventHandler)System.Delegate.Remove(i_WaitHandler, value);
                }
                while (i_WaitHandler != System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_StateChanged, i_ObjCopy, i_WaitHandler));
            }
        }

        private void onStateChanged(EventArgs i_Args)
        {
            if (m_StateChanged != null)
            {
                m_StateChanged(this, i_Args);
            }
        }

        public ePurplizerServiceProceeState State
        {
            // CheckSync runs on reads too, not only on changes.
            get { m_Service.CheckSync(); return m_State; }
            internal set
            {
                m_Service.CheckSync();
                // Setting the current value again skips both the log and the event.
                if (m_State != value)
                {
                    s_Logger.LogInfo("State changed from {0} to {1}", this.m_State, value);
                    this.m_State = value;
                    onStateChanged(EventArgs.Empty);
                }
            }
        }
    }
}

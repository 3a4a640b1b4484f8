/*
 * Tracks a Purplizer service's connection state and raises StateChanged when it changes. Reading
 * or writing State calls syncRequired first, so both belong on the synchronized context. The
 * constructor sets the state to UNDEFINED.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.BL.BaseAdapters;
using System;

namespace IxneVia.Client.BL.PurplizerAdapters
{
    public class PurplizerServiceModelBase : BACBaseModel
    {
        static readonly ILogger s_Logger = LogHelper.GetLogger();

        private PurplizerServiceBase purplizerService
        {
            get { return (PurplizerServiceBase)this.Service; }
        }

        public PurplizerServiceModelBase(PurplizerServiceBase i_Service)
            : base(i_Service)
        {
            this.m_State = ePurplizerServiceState.UNDEFINED;
        }

        public event EventHandler StateChanged;

        /// <summary>
        /// Handlers run synchronously on the caller's thread, inside the State setter.
        /// </summary>
        private void onStateChanged(EventArgs i_Args)
        {
            if (StateChanged != null)
            {
                StateChanged(this, i_Args);
            }
        }

        public ePurplizerServiceState State 
        {
            get
            {
                syncRequired();
                return m_State; 
            }
            // Internal, so only code in this assembly can change the state.
            internal set
            {
                syncRequired();
                // Only a real change is logged and raises StateChanged; setting the same value
                // does nothing.
                if (this.m_State != value)
                {
                    s_Logger.LogInfo("State changed from {0} to {1}", m_State, value);
                    m_State = value;
                    onStateChanged(EventArgs.Empty);
                }
            }
        }
        private ePurplizerServiceState m_State;
    }
}

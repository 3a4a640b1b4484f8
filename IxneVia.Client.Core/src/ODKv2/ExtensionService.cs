/*
 * Represents a service extension with no window: launching does nothing, it is never visible, and
 * Show, Hide and Close have no effect.
 */
using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.Client.Core.ODKv2
{
    internal class ExtensionService : Extension
    {
        private bool m_isLoaded = false;

        public ExtensionService(ExtensionData i_ExtensionData)
            : base(i_ExtensionData)
        {
        }

        /// <summary>
        /// Any launch request that reaches this override is dropped, so no window or other effect
        /// results.
        /// </summary>
        protected override void DoLaunch(object i_Parameter, bool silent = true)
        {
            // One does not simply launch a service
        }

        public override bool IsRunning
        {
            get { return m_isLoaded; }
        }

        #region ITray

        internal override bool IsVisible
        {
            get { return false; }
        }

        internal override void Show()
        {
            //NO OP
        }

        internal override void Hide()
        {
            //NO OP
        }
        #endregion

        public override void Close()
        {
            //NO OP
        }
    }
}

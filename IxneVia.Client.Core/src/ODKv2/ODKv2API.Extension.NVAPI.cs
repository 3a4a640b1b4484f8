using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Managers;
using System;

namespace IxneVia.Client.Core.ODKv2
{
    #region NVAPI Event Args

    /// <summary>
    /// Triggers when extension is crashed and close/restart is pending
    /// </summary>
    public class ExtensionPendingRestartEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the add-on whose crash left a close or restart pending.
        /// </summary>
        public ExtensionPendingRestartEventArgs(Client.BL.ODKAdapters.ExtensionData ext)
        {
            this.Extension = ext;
        }

        /// <summary>
        /// Extension that crashed (creator app)
        /// </summary>
        public Client.BL.ODKAdapters.ExtensionData Extension { get; private set; }
    }
    #endregion

}

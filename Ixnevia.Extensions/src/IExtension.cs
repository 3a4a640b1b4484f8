using System;
using System.IO;
using IxneVia.Client.CommonUtils.Helper;

namespace Ixnevia.Extensions
{
    public interface IExtension
    {
        #region Public Methods
        bool ExecuteScriptAsync(string script, string windowId = null);
        /// <param name="windowId">optional, default window if none is supplied</param>
        bool ExecuteScriptAsync(string script, string windowId, out string error);
        #endregion

        Stream GetResource(string relativePath);

        #region Properties
        string UID { get; }
        Version Version { get; }

        IExtensionData Data { get; }

        bool IsRunning { get; }

        /// <summary>The queue the app's events are raised on, one after another.</summary>
        ProcessQueue<Action> InvokeEventsThread { get; }
        #endregion

        #region Events
        event EventHandler<ScriptResultEventArgs> ScriptExecuted;
        #endregion
    }
}

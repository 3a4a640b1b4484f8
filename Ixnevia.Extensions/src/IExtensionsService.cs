/*
 * Controls running apps by UID: launching, closing, looking up and listing them, reporting launch
 * failures and launch completion. It raises events when web apps open or close and exposes the
 * dispatcher that launches run on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Ixnevia.Extensions
{
    public interface IExtensionsService
    {
        #region Methods
        /// <summary>
        /// parameters is an untyped object that may be left null; silent defaults to true.
        /// </summary>
        bool LaunchApp(string uid, object parameters = null, bool silent = true);
        void CloseExtension(string uid);

        IExtension GetExtension(string uid);
        /// <summary>
        /// The apps running now.
        /// </summary>
        IEnumerable<IExtension> GetRunningExtensions();
        bool IsRunning(string uid);
        void LaunchErrorMessage(string i_UID, IExtensionData i_Data, Exception i_Exception);
        void OnExtensionLaunched(IExtension i_Extension);
        #endregion

        #region Events
        event EventHandler<ExtensionEventArgs> WebAppLaunched;
        event EventHandler<ExtensionWebAppClosedEventArgs> WebAppClosed;
        #endregion

        /// <summary>
        /// The dispatcher of the thread apps are launched on.
        /// </summary>
        Dispatcher AppDispatcher { get; }
    }
}

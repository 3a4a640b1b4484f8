using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Ixnevia.Extensions
{
    public interface IExtensionsService
    {
        #region Methods
        bool LaunchApp(string uid, object parameters = null, bool silent = true);
        void CloseExtension(string uid);

        IExtension GetExtension(string uid);
        /// <summary>
        /// The apps running now.
        /// </summary>
        IEnumerable<IExtension> GetRunningExtensions();
        void LaunchErrorMessage(string i_UID, IExtensionData i_Data, Exception i_Exception);
        void OnExtensionLaunched(IExtension i_Extension);
        #endregion

        /// <summary>
        /// The dispatcher of the thread apps are launched on.
        /// </summary>
        Dispatcher AppDispatcher { get; }
    }
}

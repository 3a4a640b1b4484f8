/*
 * Lists extensions, either the user-installed subset or all of them, and raises ExtensionEvent for
 * changes.
 */
using System;

namespace Ixnevia.Extensions
{
    public interface IExtensionDataService
    {
        #region Events
        event EventHandler<ExtensionDataEvent> ExtensionEvent;
        #endregion

        #region Methods
        IExtensionData[] GetUserInstalledExtensions();
        IExtensionData[] GetAllExtensions();
        #endregion
    }
}

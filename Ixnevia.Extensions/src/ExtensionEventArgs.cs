/*
 * Event data that names the extension an event is about; UID is read through Extension.Data on
 * each access, so a null extension makes it throw.
 */
using System;

namespace Ixnevia.Extensions
{
    public class ExtensionEventArgs : EventArgs
    {
        public IExtension Extension
        {
            get;
            private set;
        }
        public string UID
        {
            get { return Extension.Data.UID; }
        }
        public ExtensionEventArgs(IExtension extension)
        {
            Extension = extension;
        }

    }
}

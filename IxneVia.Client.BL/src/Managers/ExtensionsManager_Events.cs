using System;
using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// UID is read from the old data, so the constructor throws on a null i_OldData while a null
    /// i_NewData is accepted.
    /// </summary>
    public class ExtensionUpdatedEventArgs : EventArgs
    {
        public ExtensionUpdatedEventArgs(ExtensionData i_OldData, ExtensionData i_NewData)
        {
            OldExtensionData = i_OldData;
            NewExtensionData = i_NewData;
            UID = i_OldData.UID;
        }

        public string UID { get; private set; }

        public ExtensionData OldExtensionData { get; private set; }

        public ExtensionData NewExtensionData { get; private set; }
    }

    public class ExtensionLoadedEventArgs : EventArgs
    {
        /// <summary>
        /// Silently is stored as given; how it is used is left to the event handlers.
        /// </summary>
        public ExtensionLoadedEventArgs(ExtensionData i_ExtensionData, bool i_Silently)
        {
            Silently = i_Silently;
            ExtensionData = i_ExtensionData;
        }

        /// <summary>For a load that follows an install: whether it updated an app or installed a new one.</summary>
        public ExtensionLoadedEventArgs(ExtensionData i_ExtensionData, bool isUpate, bool isNew)
        {
            ExtensionData = i_ExtensionData;
            IsUpdate = isUpate;
            IsNewInstallation = isNew;
        }

        public bool Silently { get; private set; }

        public ExtensionData ExtensionData { get; private set; }

        /// <summary>The app replaced an older copy of itself.</summary>
        public bool IsUpdate { get; set; }

        /// <summary>The app was installed now, not loaded at start-up nor updated.</summary>
        public bool IsNewInstallation { get; set; }
    }

    /// <summary>An app was enabled (Enabled true) or disabled by the user.</summary>
    public class ExtensionEnbaledEventArgs : EventArgs
    {
        public ExtensionEnbaledEventArgs(ExtensionData i_ExtensionData, bool i_Enabled)
        {
            ExtensionData = i_ExtensionData;
            Enabled = i_Enabled;
        }

        public ExtensionData ExtensionData { get; private set; }

        public bool Enabled { get; private set; }
    }

    public class ExtensionRemovedEventArgs : EventArgs
    {
        public ExtensionRemovedEventArgs(ExtensionData i_ExtensionData)
        {
            ExtensionData = i_ExtensionData;
        }

        public ExtensionData ExtensionData { get; private set; }
    }

    /// <summary>
    /// Same payload shape as ExtensionRemovedEventArgs; the separate type lets handlers tell
    /// installs from removals by argument type.
    /// </summary>
    public class ExtensionInstalledEventArgs : EventArgs
    {
        public ExtensionInstalledEventArgs(ExtensionData i_ExtensionData)
        {
            ExtensionData = i_ExtensionData;
        }

        public ExtensionData ExtensionData { get; private set; }

        /// <summary>The install replaced an app that was installed already.</summary>
        public bool IsUpdate { get; set; }
    }
}

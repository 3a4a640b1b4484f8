using System;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// The capture streams of one app: ExtensionCaptureService keeps one for each app by its UID,
    /// lists the apps whose streams run, and disposes it when the app closes.
    /// </summary>
    internal sealed class ExtensionStreaming : IDisposable
    {
        public ExtensionStreaming(ExtensionWebApp extension)
        {
            Extension = extension;
        }

        /// <summary>The app; null once disposed.</summary>
        public ExtensionWebApp Extension { get; private set; }

        public void Dispose()
        {
            Extension = null;
        }
    }
}

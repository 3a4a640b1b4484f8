// Stand-in for the Chromium renderer binding (Xilium.CefGlue): the base of the objects that the
// renderer holds references to. Here nothing native is held.
using System;

namespace Xilium.CefGlue
{
    public abstract class CefRefCounted : IDisposable
    {
        /// <summary>Called when the renderer lets go of its last reference.</summary>
        protected virtual void OnReleased() { }

        protected virtual void Dispose(bool disposing) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

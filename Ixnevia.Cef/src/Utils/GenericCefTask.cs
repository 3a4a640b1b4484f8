/*
 * CEF task that runs a stored action with its argument when CEF executes it, then drops both
 * references. Exceptions from the action are swallowed. A task created with refCount true
 * increments a static counter. When an Execute finishes with the counter above 100,
 * MemoryController.PerformGCCollect(false) runs and the counter resets.
 */
using Xilium.CefGlue;
using System;
using IxneVia.Client.CommonUtils.Utils;

namespace Ixnevia.Cef.Utils
{
    public class GenericCefTaskBase<T> : CefTask where T: class
    {
        /// <summary>
        /// A static field in a generic class exists once per closed type, so
        /// GenericCefTaskBase&lt;string&gt; and GenericCefTask keep separate counts.
        /// </summary>
        static uint s_counter_ = 0;
        private Action<T> _action;
        private T _args;

        public GenericCefTaskBase()
        {
        }

        public GenericCefTaskBase(Action<T> i_Action, T i_Args, bool refCount = false)
        {
            if (refCount)
            {
                s_counter_++;
            }
            _action = i_Action;
            _args = i_Args;
        }

        protected override void Execute()
        {
            try
            {
                if (_action != null)
                {
                    _action.Invoke(_args);
                }
            }
            catch { }
            finally
            {
                _action = null;
                _args = null;
            }

            // Checked after every Execute, counted or not. The first Execute after the 101st
            // counted creation triggers the collection.
            if (s_counter_ > 100)
            {
                MemoryController.PerformGCCollect(false);
                s_counter_ = 0;
            }
        }

        protected override void OnReleased()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            GC.SuppressFinalize(this);
        }
    }

    public class GenericCefTask : GenericCefTaskBase<object>
    {
    }
}

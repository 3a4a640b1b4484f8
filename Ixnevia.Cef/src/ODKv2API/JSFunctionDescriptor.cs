using System;
using System.Collections.Generic;
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json.Linq;

namespace ODKv2API
{
    /// <summary>
    /// A page-script callback that native code calls back, by the id the page gave it. KeepAlive
    /// keeps the callback on the page side for further results.
    /// </summary>
    public abstract class JSFunctionDescriptorBase
    {
        protected static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        protected JSFunctionDescriptorBase(int id)
        {
            ID = id;
        }

        public int ID { get; }

        public bool KeepAlive { get; set; }

        public virtual void Cancel()
        {
        }
    }

    /// <summary>A callback that takes any arguments.</summary>
    public abstract class JSFunctionDescriptor : JSFunctionDescriptorBase
    {
        protected JSFunctionDescriptor(int id) : base(id)
        {
        }

        public abstract void Invoke(params object[] i_Args);

        /// <summary>
        /// An error result that both the older ("status"/"reason") and the newer
        /// ("success"/"error") page-side readers understand.
        /// </summary>
        public static Dictionary<string, object> CreateBackwardsCompatibleErrorResponse(string error)
        {
            return new Dictionary<string, object>
            {
                ["success"] = false,
                ["error"] = error,
                ["status"] = Constants.kStatusError,
                ["reason"] = error,
            };
        }
    }

    /// <summary>
    /// A callback that takes one typed result. It stands wherever an untyped callback is taken;
    /// called untyped, its first argument is the result, as the object itself when it is a T
    /// (e.g. handed on through an interface it implements), else read into a T.
    /// </summary>
    public abstract class JSFunctionDescriptor<T> : JSFunctionDescriptor where T : JSFunctionBaseResult
    {
        protected JSFunctionDescriptor(int id) : base(id)
        {
        }

        public abstract void Invoke(T result);

        public override void Invoke(params object[] i_Args)
        {
            object arg = i_Args != null && i_Args.Length > 0 ? i_Args[0] : null;
            Invoke(arg as T ?? (arg == null ? null : JObject.FromObject(arg).ToObject<T>()));
        }
    }

    public static class Constants
    {
        public const string kStatusSuccess = "success";
        public const string kStatusError = "error";
    }

    public static class CallbackUtils
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>Answers a page callback when there is one; a failure to answer is logged, not thrown.</summary>
        public static void SafeInvokeCallback(JSFunctionDescriptor callback, params object[] args)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                callback.Invoke(args);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to answer a page callback", ex);
            }
        }
    }
}

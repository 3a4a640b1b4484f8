/*
 * Builds a wakeup rule from its options, or returns null together with an error message when it
 * cannot.
 */
using System;


using IxneVia.Client.CommonUtils.Logging;


namespace IxneVia.Client.Core.ODKv2.Wakeup
{
    sealed class WakeupRulesFactory
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
       public static IExtensionWakeupRule CreateRule(string uid,string name,ODKv2API.WakeupOptions option, out string error)
        {
            error = null;
            try
            {
                
                // Only file_system is handled. Any other type returns null with error set to
                // "unsupported rule".
                switch (option.type)
                {
                    case ODKv2API.eWakeupType.file_system:
                        {
                            return new FileSystemWakeupRule(uid,name,option);
                        }
                    default:
                        {
                            error = "unsupported rule";
                        }
                        break;
                }
                return null;
            }
            catch (Exception err)
            {
                _logger.LogErrorEx("Wakeup rule creation error: " + uid + " - " + name + " (type: " + option.type.ToString() + ")", err);
                // Constructor failures, such as a missing or nonexistent path, are logged and
                // their message is handed back through error, so callers check for null instead of
                // catching.
                error = err.Message;
            }
            return null;
        }
    }
}

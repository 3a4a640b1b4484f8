using System;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        private static readonly ILogger s_AuditLogger = LogHelper.GetLogger();

        /// <summary>
        /// Logs a caught exception under its category and reports it to the server's exception log,
        /// with the client's version and the message as its extra information.
        /// </summary>
        public void AuditException(Exception i_Exception, eLogCategories i_Category, string i_Message)
        {
            s_AuditLogger.LogErrorEx(i_Message, i_Exception);
            s_AuditLogger.LogExceptionAsync(i_Exception, i_Message, i_Category.ToString(), CurrentVersion, i_Message);
        }
    }
}

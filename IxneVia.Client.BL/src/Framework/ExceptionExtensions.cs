/*
 * Adds a ToLongString extension to Exception that returns the text Logger.ToLongString produces
 * for it.
 */
using System;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Framework
{
    public static class ExceptionExtensions
    {
        public static string ToLongString(this Exception s_This)
        {
            return Logger.ToLongString(s_This);
        }
    }
}

/*
 * Parse errors thrown by Message.Create: InvalidMessageException for null or empty frames, and
 * UnSupportedMessageStructureException, carrying the raw text, for frames with an unusable leading
 * character.
 */
using System;

namespace IxneVia.Client.CommonUtils.Web.SocketIO
{
    public class InvalidMessageException : Exception
    {
        public InvalidMessageException(string message)
            : base(message)
        { }
    }

    public class UnSupportedMessageStructureException : Exception
    {
        public UnSupportedMessageStructureException(string message)
            : base(message)
        { }
    }
}

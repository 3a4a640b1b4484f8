/*
 * Holds the parsed form of lines read from the Purplizer process: a reply with its text and State,
 * a notification with its ID and action, and in both cases a tree of data nodes for the
 * parameters.
 */
using System.Collections.Generic;

namespace IxneVia.Client.BL.PurplizerAdapters
{
    public class PurplizerReplyData
    {
        public string Reply
        {
            get;
            set;
        }

        public PurplizerDataNode PurplizerData
        {
            get;
            set;
        }

        public string State
        {
            get;
            set;
        }
    }

    public class PurplizerNotificationData
    {
        public string NotificationID
        {
            get;
            set;
        }

        public string NotificationAction
        {
            get;
            set;
        }

        public PurplizerDataNode PurplizerData
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Parsing fills either Data for a plain value or ListPurplizerDataNode for a braced list, and
    /// Params for the key=value pairs of a line or list item.
    /// </summary>
    public class PurplizerDataNode
    {
        public string Data
        {
            get;
            set;
        }

        public PurplizerDataNode[] ListPurplizerDataNode
        {
            get;
            set;
        }

        public Dictionary<string, PurplizerDataNode> Params
        {
            get;
            set;
        }
    }
}

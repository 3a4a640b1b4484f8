/*
 * Twitter share parameters. Everything comes from CommonShareParams, and the type itself is what
 * TwitterService accepts.
 */
using System.IO;
using Ixnevia.Social.Common.Share;
using IxneVia.BL.Interfaces.Enums.Social;

namespace Ixnevia.Social.Twitter
{
    public class TwitterShareParams : CommonShareParams
    {
        public TwitterShareParams() : base() { }

        public TwitterShareParams(FileInfo asset, string content) : base(asset, content) { }
    }
}

using System.IO;
using Ixnevia.Social.Common.Share;

namespace Ixnevia.Social.Discord
{
    /// <summary>
    /// A share to one Discord channel: the asset and the message text.
    /// </summary>
    public class DiscordShareParams : CommonShareParams
    {
        public DiscordShareParams()
        {
        }

        public DiscordShareParams(FileInfo asset, string channelId, string content) : base(asset, content)
        {
            ChannelId = channelId;
        }

        public string ChannelId { get; set; }
    }
}

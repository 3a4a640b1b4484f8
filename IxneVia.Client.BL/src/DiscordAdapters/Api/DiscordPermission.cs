using System;
using Newtonsoft.Json;

namespace IxneVia.Client.BL.DiscordAdapters.Api
{
    /// <summary>
    /// A per-channel permission overwrite; Allow and Deny are bitmasks made of the kPerm flags
    /// below.
    /// </summary>
    public class DiscordPermission
    {
        internal const uint kPermCreateInstantInvite = 1 << 0;
        internal const uint kPermKickMembers = 1 << 1;
        internal const uint kPermBanMembers = 1 << 2;
        internal const uint kPermAdministrator = 1 << 3;
        internal const uint kPermManageChannels = 1 << 4;
        internal const uint kPermManageGuild = 1 << 5;
        internal const uint kPermAddReactions = 1 << 6;
        internal const uint kPermViewAuditLog = 1 << 7;
        /// <summary>
        /// Bits 8, 9 and 19 have no constant here.
        /// </summary>
        internal const uint kPermViewChannel = 1 << 10;
        internal const uint kPermSendMessages = 1 << 11;
        internal const uint kPermSendTTSMessages = 1 << 12;
        internal const uint kPermManageMessages = 1 << 13;
        internal const uint kPermEmbedLinks = 1 << 14;
        internal const uint kPermAttachFiles = 1 << 15;
        internal const uint kPermReadMessageHistory = 1 << 16;
        internal const uint kPermMentionEveryone = 1 << 17;
        internal const uint kPermUseExternalEmojis = 1 << 18;
        internal const uint kPermConnect = 1 << 20;
        internal const uint kPermSpeak = 1 << 21;
        internal const uint kPermMuteMembers = 1 << 22;
        internal const uint kPermDeafenMembers = 1 << 23;
        internal const uint kPermMoveMembers = 1 << 24;
        internal const uint kPermUseVAD = 1 << 25;
        internal const uint kPermChangeNickname = 1 << 26;
        internal const uint kPermManageNicknames = 1 << 27;
        internal const uint kPermManageRoles = 1 << 28;
        internal const uint kPermManageWebhooks = 1 << 29;
        internal const uint kPermManageEmojis = 1 << 30;
        /// <summary>
        /// Mask of permission bits treated as granting everything.
        /// </summary>
        internal const uint kPermAll = 0x7FF7FCFF;

        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("deny")]
        public uint Deny { get; set; }
        [JsonProperty("allow")]
        public uint Allow { get; set; }
    }
}

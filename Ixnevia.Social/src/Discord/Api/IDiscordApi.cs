/*
 * Discord contracts: an API for user info, guilds, channels and sending messages, each returning
 * its ApiStatus paired with the data; a delegate notified of login state; and the channel kinds.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixnevia.Social.Common;

namespace Ixnevia.Social.Discord.Api
{
    public interface IDiscordApi
	{
        Task<KeyValuePair<ApiStatus, DiscordUser>> GetUserInfoAsync();
        Task<KeyValuePair<ApiStatus, List<DiscordGuild>>> GetUserGuildsAsync();
        Task<KeyValuePair<ApiStatus, List<DiscordChannel>>> GetGuildChannelsAsync(string guildId);
        Task<KeyValuePair<ApiStatus, DiscordMessage>> SendMessageAsync(string channelId, string content);
    }

    public interface IDiscordApiDelegate
    {
        void OnLoggedIn(DiscordUser userInfo);
        void OnLoggedOut();
        void OnLoggingIn();
    }

    /// <summary>
    /// Internal to this assembly; the members take the default values 0 through 4.
    /// </summary>
    internal enum eChannelType
    {
        Text,
        DirectMessage,
        Voice,
        GroupMessage,
        Category
    }
}

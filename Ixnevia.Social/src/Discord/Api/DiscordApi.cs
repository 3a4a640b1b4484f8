/*
 * Wraps Discord's REST endpoints on top of RestApiRequest and returns every outcome as an
 * ApiStatus paired with a parsed model, or with null on failure. SetToken starts a login that
 * fetches the current user, caches it in _currentUser and reports progress through the delegate.
 * Later calls such as GetGuildChannelsAsync depend on that cached user. Channel listing fetches
 * the member, the guild and the channels in turn, then DiscordApiUtils layers role permissions and
 * channel overwrites to keep only the channels the user may post in. The send methods post first,
 * then read the channel back to build a link to the new message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using Ixnevia.Social.Common;

namespace Ixnevia.Social.Discord.Api
{
    public class DiscordApi : IDiscordApi, IRestApiRequestDelegate
    {
        /// <summary>
        /// Every endpoint constant below is relative and is appended to this prefix; the {0} and
        /// {1} placeholders are filled by String.Format at call time.
        /// </summary>
        private const string kDiscordUrlPrefix = "https://discordapp.com/api/v6/";
        private const string kDiscordUrlInfo = "users/@me";
        private const string kDiscordUrlGetGuild = "guilds/{0}";
        private const string kDiscordUrlListGuilds = "users/@me/guilds";
        private const string kDiscordUrlListChannels = "guilds/{0}/channels";
        private const string kDiscordUrlGetChannel = "channels/{0}";
        private const string kDiscordUrlSendMessage = "channels/{0}/messages";
        private const string kDiscordUrlGuildMemberInfo = "guilds/{0}/members/{1}";
        /// <summary>
        /// The avatar and icon formats turn the bare hash from a reply into an image path built
        /// from the owner id and the hash.
        /// </summary>
        private const string kDiscordAvatarUrlFormat = "https://cdn.discordapp.com/avatars/{0}/{1}.png";
        private const string kDiscordGuildIconUrlFormat = "https://cdn.discordapp.com/icons/{0}/{1}.png";
        /// <summary>
        /// Takes the guild id, channel id and message id in that order, which is why the send
        /// methods must read the channel to learn its guild.
        /// </summary>
        private const string kDiscordChannelMessageUrlFormat = "https://discordapp.com/channels/{0}/{1}/{2}";
        /// <summary>
        /// Doubled braces are literal braces under String.Format, so only {0} (content) and {1}
        /// (nonce) are substituted. Content is inserted raw, so the caller must escape it for a
        /// JSON string first.
        /// </summary>
        private const string kDiscordMessageFormat = "{{\"content\":\"{0}\",\"nonce\":\"{1}\",\"tts\":false}}";
        private const string kDefaultReferer = "https://discordapp.com/channels/@me";
        private const string kDefaultOrigin = "https://discordapp.com";
        /// <summary>
        /// Passed unchanged to the request config as the X-Super-Properties custom header.
        /// </summary>
        private const string kXSuperProperties = "eyJvcyI6IldpbmRvd3MiLCJicm93c2VyIjoiQ2hyb21lIiwiZGV2aWNlIjoiIiwicmVmZXJyZXIiOiIiLCJyZWZlcnJpbmdfZG9tYWluIjoiIiwicmVmZXJyZXJfY3VycmVudCI6IiIsInJlZmVycmluZ19kb21haW5fY3VycmVudCI6IiIsInJlbGVhc2VfY2hhbm5lbCI6InN0YWJsZSIsImNsaWVudF9idWlsZF9udW1iZXIiOjE2MDAyfQ=="; 

        /// <summary>
        /// Set only after a successful login and cleared by Disconnect; GetGuildChannelsAsync
        /// refuses to run while it is null.
        /// </summary>
        private DiscordUser _currentUser;

        private readonly IDiscordApiDelegate _delegate;
        private readonly RestApiRequest _apiRequest;

        /// <summary>
        /// Returns the same field as GetToken; an empty string means no token has been set.
        /// </summary>
        public string CurrentToken { get { return _currentToken; } }

        private string _currentToken = String.Empty;
        /// <summary>
        /// Starts true and becomes false only when a login begins, so Disconnect does nothing
        /// before any login attempt.
        /// </summary>
        private bool _disconnected = true;

        public DiscordApi(IDiscordApiDelegate apiDelegate)
        {
            _delegate = apiDelegate;
            // Passes this object as the request delegate, together with a fixed Referer and the
            // two custom headers. The instance is built once here and reused for every call.
            _apiRequest = new RestApiRequest(this,
                new RestApiRequestConfig()
                {
                    Referrer = kDefaultReferer,
                    CustomHeaders = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("X-Super-Properties", kXSuperProperties),
                        new KeyValuePair<string, string>("Origin", kDefaultOrigin)
                    }
                });
        }

        public async Task<KeyValuePair<ApiStatus, DiscordUser>> GetUserInfoAsync()
        {
            var response = await _apiRequest?.GetAsync(kDiscordUrlPrefix + kDiscordUrlInfo);
            // A transport failure or an empty body returns the request's own status with a null
            // user, so callers see that error code rather than UnknownError.
            if (!response.Key.Success || String.IsNullOrEmpty(response.Value.Body))
                return new KeyValuePair<ApiStatus, DiscordUser>(response.Key, null);

            try
            {
                DiscordUser user = JsonUtils.Deserialize<DiscordUser>(response.Value.Body);
                // Replaces the avatar hash with a full image URL only when the id is non-empty and
                // a hash is present; a user without an avatar keeps null. A missing id throws here
                // and ends in the catch as UnknownError.
                if (user.Id.Length > 0 && user.Avatar != null)
                    user.Avatar = String.Format(kDiscordAvatarUrlFormat, user.Id, user.Avatar);
                
                return new KeyValuePair<ApiStatus, DiscordUser>(response.Key, user);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to parse a Discord User response", e);
                ApiStatus apiStatus = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
                return new KeyValuePair<ApiStatus, DiscordUser>(apiStatus, null);
            }
        }

        /// <summary>
        /// Returns the guild exactly as parsed. Unlike GetUserGuildsAsync, its Icon stays a bare
        /// hash.
        /// </summary>
        public async Task<KeyValuePair<ApiStatus, DiscordGuild>> GetGuildAsync(string guildId)
        {
            string url = kDiscordUrlPrefix + String.Format(kDiscordUrlGetGuild, guildId);
            var response = await _apiRequest.GetAsync(url);
            if (!response.Key.Success || String.IsNullOrEmpty(response.Value.Body))
                return new KeyValuePair<ApiStatus, DiscordGuild>(response.Key, null);

            try
            {
                var guild = JsonUtils.Deserialize<DiscordGuild>(response.Value.Body);
                return new KeyValuePair<ApiStatus, DiscordGuild>(response.Key, guild);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to parse a Discord Guild response", e);
                ApiStatus apiStatus = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
                return new KeyValuePair<ApiStatus, DiscordGuild>(apiStatus, null);
            }
        }

        public async Task<KeyValuePair<ApiStatus, List<DiscordGuild>>> GetUserGuildsAsync()
        {
            var response = await _apiRequest?.GetAsync(kDiscordUrlPrefix + kDiscordUrlListGuilds);
            if (!response.Key.Success || String.IsNullOrEmpty(response.Value.Body))
                return new KeyValuePair<ApiStatus, List<DiscordGuild>>(response.Key, null);

            try
            {
                var guilds = JsonUtils.Deserialize<DiscordGuild[]>(response.Value.Body);
                var validGuilds = new List<DiscordGuild>();
                // Every guild is kept; the loop only rewrites icon hashes into URLs for guilds
                // that have both an id and an icon.
                foreach (var guild in guilds)
                {
                    if (guild.Id.Length > 0 && guild.Icon != null)
                        guild.Icon = String.Format(kDiscordGuildIconUrlFormat, guild.Id, guild.Icon);

                    validGuilds.Add(guild);
                }

                return new KeyValuePair<ApiStatus, List<DiscordGuild>>(response.Key, validGuilds);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to parse a Discord User response", e);
                ApiStatus apiStatus = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
                return new KeyValuePair<ApiStatus, List<DiscordGuild>>(apiStatus, null);
            }
        }

        /// <summary>
        /// Supplies the role ids that GetGuildChannelsAsync needs to work out this user's
        /// permissions in the guild.
        /// </summary>
        public async Task<KeyValuePair<ApiStatus, DiscordGuildMember>> GetGuildMemberInfoAsync(string guildId, string userId)
        {
            var url = kDiscordUrlPrefix + String.Format(kDiscordUrlGuildMemberInfo, guildId, userId);
            var response = await _apiRequest?.GetAsync(url);
            if (!response.Key.Success || String.IsNullOrEmpty(response.Value.Body))
                return new KeyValuePair<ApiStatus, DiscordGuildMember>(response.Key, null);

            try
            {
                DiscordGuildMember member = JsonUtils.Deserialize<DiscordGuildMember>(response.Value.Body);
                return new KeyValuePair<ApiStatus, DiscordGuildMember>(response.Key, member);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to parse a Discord guild member", e);
                ApiStatus apiStatus = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
                return new KeyValuePair<ApiStatus, DiscordGuildMember>(apiStatus, null);
            }
        }

        public async Task<KeyValuePair<ApiStatus, List<DiscordChannel>>> GetGuildChannelsAsync(string guildId)
        {
            // Requires a completed login, because the member lookup below needs the cached user's
            // id; without one it fails with Disconnected before any request is made.
            if (_currentUser == null)
            {
                _logger.LogError("GetGuildChannelsAsync: user is null");
                var apiStatus = new ApiStatus { Success = false, ErrorCode = ApiStatus.Error.Disconnected };
                return new KeyValuePair<ApiStatus, List<DiscordChannel>>(apiStatus, null);
            }

            // The three requests run in order: member (role ids), guild (owner id and role table),
            // then channels. The first failing status is returned unchanged.
            var memberResult = await GetGuildMemberInfoAsync(guildId, _currentUser.Id);
            if (!memberResult.Key.Success)
                return new KeyValuePair<ApiStatus, List<DiscordChannel>>(memberResult.Key, null);

            var guildResult = await GetGuildAsync(guildId);
            if (!guildResult.Key.Success)
                return new KeyValuePair<ApiStatus, List<DiscordChannel>>(guildResult.Key, null);

            string url = kDiscordUrlPrefix + String.Format(kDiscordUrlListChannels, guildId);
            var response = await _apiRequest.GetAsync(url);
            if (!response.Key.Success || String.IsNullOrEmpty(response.Value.Body))
                return new KeyValuePair<ApiStatus, List<DiscordChannel>>(response.Key, null);

            try
            {
                var channels = JsonUtils.Deserialize<DiscordChannel[]>(response.Value.Body);
                // Filters out channels the user cannot post in and tags each remaining channel
                // with Text or File.
                var validChannels = DiscordApiUtils.GetChannelsWithUserPostPermissions(guildResult.Value, memberResult.Value, channels);
                return new KeyValuePair<ApiStatus, List<DiscordChannel>>(response.Key, validChannels);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to parse a Discord channels response", e);
                ApiStatus apiStatus = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
                return new KeyValuePair<ApiStatus, List<DiscordChannel>>(apiStatus, null);
            }
        }

        /// <summary>
        /// Clear runs first, so a null or empty token leaves the token empty and the disconnected
        /// flag set without starting a login. Clear does not touch _currentUser or the delegate.
        /// </summary>
        public void SetToken(string token)
        {
            Clear();

            if (String.IsNullOrEmpty(token))
                return;

            _currentToken = token;
            // StartLoginAsync is async void and is not awaited, so SetToken returns before login
            // finishes; the outcome arrives only through the delegate callbacks.
            StartLoginAsync();
        }

        public async Task<KeyValuePair<ApiStatus, DiscordMessage>> SendMessageAsync(string channelId, string content)
        {
            try
            {
                // Takes the first value the generator yields and uses it as the message nonce.
                long id64Tag = new Id64Generator().Take(1).ToArray()[0];
                // JavaScriptStringEncode escapes quotes, backslashes and control characters
                // without adding surrounding quotes, so the content fits inside the template's
                // JSON string literal.
                var body = String.Format(kDiscordMessageFormat, HttpUtility.JavaScriptStringEncode(content), id64Tag);
                
                var url = kDiscordUrlPrefix + String.Format(kDiscordUrlSendMessage, channelId);
                var result = await _apiRequest.PostAsync(url, body);
                if (!result.Key.Success || String.IsNullOrEmpty(result.Value.Body))
                    return new KeyValuePair<ApiStatus, DiscordMessage>(result.Key, null);

                url = kDiscordUrlPrefix + String.Format(kDiscordUrlGetChannel, channelId);
                var channelInfo = await _apiRequest.GetAsync(url);
                // The message is already posted at this point, so a failed channel read returns
                // the post's status with a null message rather than the channel error.
                if (!channelInfo.Key.Success)
                    return new KeyValuePair<ApiStatus, DiscordMessage>(result.Key, null);

                // The channel reply supplies the guild id that the message link needs.
                var channel = JsonUtils.Deserialize<DiscordChannel>(channelInfo.Value.Body); // get the guild id
                var message = JsonUtils.Deserialize<DiscordMessage>(result.Value.Body);
                // ChannelUrl has no JSON mapping, so it is filled here from the guild, channel and
                // message ids.
                message.ChannelUrl = String.Format(kDiscordChannelMessageUrlFormat, channel.GuildId, channel.Id, message.Id);
                return new KeyValuePair<ApiStatus, DiscordMessage>(result.Key, message);
            }
            catch(Exception e)
            {
                _logger.LogErrorEx("Failed to send message to Discord server", e);
                ApiStatus apiStatus = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
                return new KeyValuePair<ApiStatus, DiscordMessage>(apiStatus, null);
            }
        }

        /// <summary>
        /// Reads the whole file into memory and posts it as multipart form data with content, tts
        /// and file parts to the same message endpoint as SendMessageAsync. It then reads the
        /// channel back to build the link.
        /// </summary>
        public async Task<KeyValuePair<ApiStatus, DiscordMessage>> SendFileAsync(FileInfo asset, string channelId, string content)
        {
            try
            {
                _logger.LogInfo($"Sending file to Discord channel {channelId} - {asset.FullName} ...");
                // FileShare.ReadWrite lets the open succeed while another process still holds the
                // file open for writing.
                using (var fileStream = new FileStream(asset.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var imageData = new byte[fileStream.Length];
                    fileStream.Read(imageData, 0, (int)fileStream.Length);
                    var form = new MultipartFormDataContent();

                    form.Add(new StringContent(content), "content");
                    form.Add(new StringContent("false"), "tts");
                    // The third argument is the filename sent with the part, so the server sees
                    // the file's own name.
                    form.Add(new ByteArrayContent(imageData, 0, (int)fileStream.Length), "file", asset.Name);

                    var url = kDiscordUrlPrefix + String.Format(kDiscordUrlSendMessage, channelId);
                    // Only an empty reply body ends early here; the status from the form
                    // submission is passed through as is, whatever its Success value.
                    var result = await _apiRequest.SubmitFormAsync(url, form, null, true);
                    if (String.IsNullOrEmpty(result.Value))
                        return new KeyValuePair<ApiStatus, DiscordMessage>(result.Key, null);

                    url = kDiscordUrlPrefix + String.Format(kDiscordUrlGetChannel, channelId);
                    var channelInfo = await _apiRequest.GetAsync(url);
                    // Unlike SendMessageAsync, a failed channel read returns the channel request's
                    // own status.
                    if (!channelInfo.Key.Success)
                        return new KeyValuePair<ApiStatus, DiscordMessage>(channelInfo.Key, null);

                    var channel = JsonUtils.Deserialize<DiscordChannel>(channelInfo.Value.Body); // get the guild id
                    var message = JsonUtils.Deserialize<DiscordMessage>(result.Value);
                    message.ChannelUrl = String.Format(kDiscordChannelMessageUrlFormat, channel.GuildId, channel.Id, message.Id);
                    return new KeyValuePair<ApiStatus, DiscordMessage>(result.Key, message);
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to send file to Discord server", e);
                ApiStatus apiStatus = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
                return new KeyValuePair<ApiStatus, DiscordMessage>(apiStatus, null);
            }
        }

        public string GetToken()
        {
            return _currentToken;
        }

        /// <summary>
        /// Does nothing when already disconnected. Otherwise it clears the token, forgets the
        /// cached user and notifies the delegate once.
        /// </summary>
        public void Disconnect()
        {
            if (_disconnected)
                return;

            Clear();

            _currentUser = null;
            _delegate.OnLoggedOut();
        }

        private void Clear()
        {
            _currentToken = String.Empty;
            _disconnected = true;
        }

        private async void StartLoginAsync()
        {
            // The delegate hears OnLoggingIn before the flag drops, and the flag must be false
            // before the user fetch. Otherwise the Disconnect on a failed login would return early
            // and OnLoggedOut would never fire.
            _delegate.OnLoggingIn();
            _disconnected = false;

            var response = await GetUserInfoAsync();
            if (!response.Key.Success)
            {
                Disconnect();
                return;
            }

            // The user is cached before OnLoggedIn fires, so handlers of that callback can already
            // list guild channels.
            _currentUser = response.Value;
            _delegate.OnLoggedIn(response.Value);
        }

        /// <summary>
        /// A single static logger is shared by every instance.
        /// </summary>
        private static readonly ILogger _logger = LogHelper.GetLogger();
    }

    internal static class DiscordApiUtils
    {
        /// <summary>
        /// Keeps only channels whose Type equals eChannelType.Text. It writes UserPostPermission on
        /// the passed channel objects themselves: None, then Text if View Channel and Send Messages
        /// are both granted, then File if Attach Files is granted as well. Channels that are not
        /// text channels are neither returned nor modified.
        /// </summary>
        public static List<DiscordChannel> GetChannelsWithUserPostPermissions(DiscordGuild guild, DiscordGuildMember guildMember, DiscordChannel[] channels)
        {
            List<DiscordChannel> result = new List<DiscordChannel>();
            foreach (var channel in channels.Where(x => x.Type == (int)eChannelType.Text)) // guild text channels
            {
                channel.UserPostPermission = DiscordChannel.PostPermission.None;
                var permissions = computePermissions(guildMember, guild, channel);
                // Example: a result of 0x0C00 (bits 10 and 11) passes as Text, and 0x8C00 adds bit
                // 15 and becomes File.
                if ((permissions & DiscordPermission.kPermViewChannel) > 0 && (permissions & DiscordPermission.kPermSendMessages) == DiscordPermission.kPermSendMessages)
                {
                    channel.UserPostPermission = DiscordChannel.PostPermission.Text;

                    if ((permissions & DiscordPermission.kPermAttachFiles) == DiscordPermission.kPermAttachFiles)
                        channel.UserPostPermission = DiscordChannel.PostPermission.File;

                    result.Add(channel);
                }
            }

            return result;
        }

        /// <summary>
        /// Permissions are built in two phases, guild-wide roles first and then this channel's
        /// overwrites.
        /// </summary>
        private static uint computePermissions(DiscordGuildMember member, DiscordGuild guild, DiscordChannel channel)
        {
            var basePermissions = computeBasePermissions(member, guild);
            var finalPermissions = computeOverwritePermissions(basePermissions, member, guild, channel);
            return finalPermissions;
        }

        private static uint computeBasePermissions(DiscordGuildMember member, DiscordGuild guild)
        {
            uint result = 0;
            
            // The guild owner gets every flag regardless of roles.
            if (guild.OwnerId == member.User.Id)
                return DiscordPermission.kPermAll;

            // The role whose id equals the guild id is the base role every member has. First
            // throws if the guild lacks it, and that exception ends in GetGuildChannelsAsync's
            // catch as UnknownError.
            result = guild.Roles.Where(x => x.Id == guild.Id).First().Permissions; // the everyone role
            foreach (string role in member.Roles)
            {
                // A role id with no match in the guild's role table adds nothing instead of
                // throwing.
                var roleObj = guild.Roles.Where(x => x.Id == role).FirstOrDefault();
                result |= roleObj?.Permissions ?? 0;
            }

            // Administrator anywhere in the combined roles grants every flag.
            if ((result & DiscordPermission.kPermAdministrator) == DiscordPermission.kPermAdministrator)
                return DiscordPermission.kPermAll;

            return result;
        }

        /// <summary>
        /// Applies overwrites in a fixed order: the guild-wide entry, then all of the member's role
        /// entries merged together, then the member's own entry. Each layer removes its denies
        /// before adding its allows, so a later layer wins. Example: base grants Send Messages, the
        /// guild entry denies it, a role allows it back, and a member entry denying it removes it
        /// again.
        /// </summary>
        private static uint computeOverwritePermissions(
            uint basePermissions, DiscordGuildMember member,
            DiscordGuild guild, DiscordChannel channel)
        {
            // kPermAll includes the Administrator bit, so an owner or administrator base stays at
            // all here.
            if ((basePermissions & DiscordPermission.kPermAdministrator) == DiscordPermission.kPermAdministrator)
                return DiscordPermission.kPermAll;

            uint result = basePermissions;
            
            // guild @everyone role overwrites
            var everyoneOverwrite = channel.Permissions.Where(x => x.Id == guild.Id).FirstOrDefault();
            // The entry whose id equals the guild id holds the channel overwrite for the base
            // role.
            if (everyoneOverwrite != null)
            {
                result = result & ~everyoneOverwrite.Deny;
                result = result | everyoneOverwrite.Allow;
            }

            uint roleAllows = 0;
            uint roleDenies = 0;
            var overwrites = channel.Permissions;
            // Denies and allows from all of the member's roles are merged before either is
            // applied. If one role denies a flag and another allows it, the allow wins.
            foreach (string role in member.Roles)
            {
                var roleOverwrite = overwrites.Where(x => x.Id == role).FirstOrDefault();
                if (roleOverwrite != null)
                {
                    roleAllows |= roleOverwrite.Allow;
                    roleDenies |= roleOverwrite.Deny;
                }
            }
            result = result & ~roleDenies;
            result = result | roleAllows;

            // An overwrite whose id equals the user's own id is applied last and overrides every
            // role entry.
            var memberOverwrite = overwrites.Where(x => x.Id == member.User.Id).FirstOrDefault();
            if (memberOverwrite != null)
            {
                result = result & ~memberOverwrite.Deny;
                result = result | memberOverwrite.Allow;
            }

            return result;
        }
    }

    /// <summary>
    /// Mirrors a channel from the channel list. UserPostPermission is never sent by the server; it
    /// is filled by GetChannelsWithUserPostPermissions.
    /// </summary>
    public class DiscordChannel
    {
        public enum PostPermission
        {
            None, Text, File
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("parent_id")]
        public string ParentId { get; set; }

        /// <summary>
        /// Each element is an overwrite entry whose Id is matched against the guild id, role ids or
        /// the user id.
        /// </summary>
        [JsonProperty("permission_overwrites")]
        public DiscordPermission[] Permissions { get; set; }

        [JsonProperty("guild_id")]
        public string GuildId { get; set; }

        [JsonProperty("user_post_permission")]
        public PostPermission UserPostPermission { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Roles must include the entry whose Id equals this guild's Id, because base permission
    /// computation starts from it.
    /// </summary>
    public class DiscordGuild
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Holds the hash as received; only GetUserGuildsAsync turns it into a URL.
        /// </summary>
        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("owner_id")]
        public string OwnerId { get; set; }

        [JsonProperty("roles")]
        public DiscordRole[] Roles { get; set; }

        public override string ToString()
        {
            return $"{Name} ({Id})";
        }
    }

    public class DiscordGuildMember
    {
        [JsonProperty("user")]
        public DiscordUser User { get; set; }

        [JsonProperty("roles")]
        public string[] Roles { get; set; }
    }

    public class DiscordMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("channel_id")]
        public string ChannelId { get; set; }

        /// <summary>
        /// Not mapped from the reply; the send methods fill it after parsing.
        /// </summary>
        public string ChannelUrl { get; set; }

        public override string ToString()
        {
            return Id.ToString();
        }
    }

    /// <summary>
    /// Serves two roles. Its constants are the permission bit flags, and its instances are channel
    /// overwrite entries carrying an Id with allow and deny masks.
    /// </summary>
    public class DiscordPermission
    {
        internal const uint kPermCreateInstantInvite = 1u << 0;
        internal const uint kPermKickMembers = 1u << 1;
        internal const uint kPermBanMembers = 1u << 2;
        internal const uint kPermAdministrator = 1u << 3;
        internal const uint kPermManageChannels = 1u << 4;
        internal const uint kPermManageGuild = 1u << 5;
        internal const uint kPermAddReactions = 1u << 6;
        internal const uint kPermViewAuditLog = 1u << 7;
        /// <summary>
        /// Bits 8, 9 and 19 have no constant here.
        /// </summary>
        internal const uint kPermViewChannel = 1u << 10;
        internal const uint kPermSendMessages = 1u << 11;
        internal const uint kPermSendTTSMessages = 1u << 12;
        internal const uint kPermManageMessages = 1u << 13;
        internal const uint kPermEmbedLinks = 1u << 14;
        internal const uint kPermAttachFiles = 1u << 15;
        internal const uint kPermReadMessageHistory = 1u << 16;
        internal const uint kPermMentionEveryone = 1u << 17;
        internal const uint kPermUseExternalEmojis = 1u << 18;
        internal const uint kPermConnect = 1u << 20;
        internal const uint kPermSpeak = 1u << 21;
        internal const uint kPermMuteMembers = 1u << 22;
        internal const uint kPermDeafenMembers = 1u << 23;
        internal const uint kPermMoveMembers = 1u << 24;
        internal const uint kPermUseVAD = 1u << 25;
        internal const uint kPermChangeNickname = 1u << 26;
        internal const uint kPermManageNicknames = 1u << 27;
        internal const uint kPermManageRoles = 1u << 28;
        internal const uint kPermManageWebhooks = 1u << 29;
        internal const uint kPermManageEmojis = 1u << 30;
        /// <summary>
        /// Equals the OR of every flag defined above: bits 0 to 7, 10 to 18 and 20 to 30.
        /// </summary>
        internal const uint kPermAll = 0x7FF7FCFFu;

        /// <summary>
        /// Parsed but not read by the permission computation, which matches entries by Id alone.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("deny")]
        public uint Deny { get; set; }

        [JsonProperty("allow")]
        public uint Allow { get; set; }
    }

    public class DiscordRole
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Combined with OR across the member's roles in computeBasePermissions.
        /// </summary>
        [JsonProperty("permissions")]
        public uint Permissions { get; set; }
    }

    public class DiscordUser
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("discriminator")]
        public uint Discriminator { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Holds the hash as received until GetUserInfoAsync replaces it with an image URL.
        /// </summary>
        [JsonProperty("avatar")]
        public string Avatar { get; set; }

        [JsonProperty("verified")]
        public bool Verified { get; set; }

        public override string ToString()
        {
            // Renders as username and discriminator joined by '#'.
            return $"{Username}#{Discriminator}";
        }
    }
}

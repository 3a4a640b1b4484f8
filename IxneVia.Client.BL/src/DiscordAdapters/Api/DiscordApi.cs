/*
 * Wraps the Discord REST endpoints this client needs: signing in with a token, reading the current
 * user, guilds, guild members and channels, and posting text or file messages. All requests go
 * through one RestApiRequest built in the constructor with fixed referrer and extra headers, and
 * each public call returns a pair of ApiStatus and parsed model, with a null model on failure.
 * SetToken starts an async login that stores the current user and reports progress through
 * IDiscordApiDelegate. GetGuildChannelsAsync needs that stored user, and its permission filtering
 * is done by DiscordApiUtils.
 */
using Newtonsoft.Json;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.BL.SocialAdapters.DiscordAdapters.Api;
using IxneVia.Client.BL.Utils.SnowFlake;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace IxneVia.Client.BL.DiscordAdapters.Api
{
	/// <summary>
	/// Also acts as the request delegate for its own RestApiRequest, so it must exist before the
	/// request object is built.
	/// </summary>
	public class DiscordApi : IDiscordApi, IRestApiRequestDelegate
	{
		private const string kDiscordUrlPrefix = "https://discordapp.com/api/v6/";
		private const string kDiscordUrlInfo = "users/@me";
		private const string kDiscordUrlGetGuild = "guilds/{0}";
		private const string kDiscordUrlListGuilds = "users/@me/guilds";
		private const string kDiscordUrlListChannels = "guilds/{0}/channels";
		private const string kDiscordUrlGetChannel = "channels/{0}";
		private const string kDiscordUrlSendMessage = "channels/{0}/messages";
		private const string kDiscordUrlGuildMemberInfo = "guilds/{0}/members/{1}";

		/// <summary>
		/// The first slot takes the user or guild id and the second the image hash returned by the
		/// API.
		/// </summary>
		private const string kDiscordAvatarUrlFormat = "https://cdn.discordapp.com/avatars/{0}/{1}.png";
		private const string kDiscordGuildIconUrlFormat = "https://cdn.discordapp.com/icons/{0}/{1}.png";
		/// <summary>
		/// Slots are guild id, channel id and message id, in that order.
		/// </summary>
		private const string kDiscordChannelMessageUrlFormat = "https://discordapp.com/channels/{0}/{1}/{2}";

		/// <summary>
		/// Doubled braces yield literal JSON braces; the content slot is inserted raw, so callers
		/// must escape it first.
		/// </summary>
		private const string kDiscordMessageFormat = "{{\"content\":\"{0}\",\"nonce\":\"{1}\",\"tts\":false}}";
		private const string kDefaultReferer = "https://discordapp.com/channels/@me";
		private const string kDefaultOrigin = "https://discordapp.com";
		/// <summary>
		/// Passed unchanged into the default header list set up in the constructor.
		/// </summary>
		private const string kXSuperProperties = "eyJvcyI6IldpbmRvd3MiLCJicm93c2VyIjoiQ2hyb21lIiwiZGV2aWNlIjoiIiwicmVmZXJyZXIiOiIiLCJyZWZlcnJpbmdfZG9tYWluIjoiIiwicmVmZXJyZXJfY3VycmVudCI6IiIsInJlZmVycmluZ19kb21haW5fY3VycmVudCI6IiIsInJlbGVhc2VfY2hhbm5lbCI6InN0YWJsZSIsImNsaWVudF9idWlsZF9udW1iZXIiOjE2MDAyfQ==";

		/// <summary>
		/// Set only by a successful login; GetGuildChannelsAsync reads its Id, so it must not be
		/// null when that runs.
		/// </summary>
		private DiscordUser _currentUser = null;
		public string CurrentToken => _currentToken;
		private string _currentToken = string.Empty;
		/// <summary>
		/// Starts true so that Disconnect before any login does nothing and raises no OnLoggedOut.
		/// </summary>
		private bool _disconnected = true;
		private IDiscordApiDelegate _delegate = null;
		private static readonly ILogger _logger = LogHelper.GetLogger(false);

		private RestApiRequest _apiRequest;

		public DiscordApi(IDiscordApiDelegate apiDelegate)
		{
			_delegate = apiDelegate;

			// Build a Discord API request with the following headers by default
			var discordApiRequestConfig = new RestApiRequestConfig
			{
				Referrer = kDefaultReferer,
				CustomHeaders = new List<KeyValuePair<string, string>>
				{
					new KeyValuePair<string, string>("X-Super-Properties", kXSuperProperties),
					new KeyValuePair<string, string>("Origin", kDefaultOrigin)
				}
			};

			_apiRequest = new RestApiRequest(this, discordApiRequestConfig);
		}

		public async Task<KeyValuePair<ApiStatus, DiscordUser>> GetUserInfoAsync()
		{
			// Get user info
			var url = kDiscordUrlPrefix + kDiscordUrlInfo;
			var result = await _apiRequest.GetAsync(url);
			// A successful request with an empty body still returns the success status, but with a
			// null user, so callers must check both parts.
			if (!result.Key.Success || string.IsNullOrEmpty(result.Value.Body))
			{
				return new KeyValuePair<ApiStatus, DiscordUser>(result.Key, null);
			}

			// Parse API response
			try
			{
				var user = JsonUtils.Deserialize<DiscordUser>(result.Value.Body);
				// The avatar hash is turned into a full image address, for example id "42" and
				// avatar "abc" give the avatars path ending in 42/abc.png; a null avatar is left
				// null.
				if (user.Id.Length > 0 && user.Avatar != null)
				{
					user.Avatar = string.Format(kDiscordAvatarUrlFormat, user.Id, user.Avatar);
				}

				return new KeyValuePair<ApiStatus, DiscordUser>(result.Key, user);
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx($"Failed to parse a Discord User response", ex);
			}

			// Reached only when deserializing threw.
			var status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
			return new KeyValuePair<ApiStatus, DiscordUser>(status, null);
		}

		public async Task<KeyValuePair<ApiStatus, DiscordGuild>> GetGuildAsync(string guildId)
		{
			var url = kDiscordUrlPrefix + String.Format(kDiscordUrlGetGuild, guildId);
			var result = await _apiRequest.GetAsync(url);
			if (!result.Key.Success || string.IsNullOrEmpty(result.Value.Body))
			{
				return new KeyValuePair<ApiStatus, DiscordGuild>(result.Key, null);
			}

			try
			{
				var guild = JsonUtils.Deserialize<DiscordGuild>(result.Value.Body);
				return new KeyValuePair<ApiStatus, DiscordGuild>(result.Key, guild);
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx($"Failed to parse a Discord Guild response", ex);
			}

			var status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
			return new KeyValuePair<ApiStatus, DiscordGuild>(status, null);
		}

		public async Task<KeyValuePair<ApiStatus, List<DiscordGuild>>> GetUserGuildsAsync()
		{
			// Get user guilds
			var url = kDiscordUrlPrefix + kDiscordUrlListGuilds;
			var result = await _apiRequest.GetAsync(url);
			if (!result.Key.Success || string.IsNullOrEmpty(result.Value.Body))
			{
				return new KeyValuePair<ApiStatus, List<DiscordGuild>>(result.Key, null);
			}

			// Parse API response
			try
			{
				var guilds = JsonUtils.Deserialize<DiscordGuild[]>(result.Value.Body);
				var returnObject = new List<DiscordGuild>();
				foreach (var guild in guilds)
				{
					// Each guild icon hash becomes a CDN address the same way avatars do; guilds
					// with no icon keep a null icon.
					if (guild.Id.Length > 0 && guild.Icon != null)
					{
						guild.Icon = string.Format(kDiscordGuildIconUrlFormat, guild.Id, guild.Icon);
					}
					returnObject.Add(guild);
				}

				return new KeyValuePair<ApiStatus, List<DiscordGuild>>(result.Key, returnObject);
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx($"Failed to parse a Discord User response", ex);
			}

			var status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
			return new KeyValuePair<ApiStatus, List<DiscordGuild>>(status, null);
		}

		public async Task<KeyValuePair<ApiStatus, DiscordGuildMember>> GetGuildMemberInfoAsync(string guildId, string userId)
		{
			// Get guild member info
			var url = kDiscordUrlPrefix + string.Format(kDiscordUrlGuildMemberInfo, guildId, userId);
			var result = await _apiRequest.GetAsync(url);
			if (!result.Key.Success || string.IsNullOrEmpty(result.Value.Body))
			{
				return new KeyValuePair<ApiStatus, DiscordGuildMember>(result.Key, null);
			}

			// Parse API response
			try
			{
				var member = JsonUtils.Deserialize<DiscordGuildMember>(result.Value.Body);
				return new KeyValuePair<ApiStatus, DiscordGuildMember>(result.Key, member);
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx($"Failed to parse a Discord guild member", ex);
			}

			var status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
			return new KeyValuePair<ApiStatus, DiscordGuildMember>(status, null);
		}

		public async Task<KeyValuePair<ApiStatus, List<DiscordChannel>>> GetGuildChannelsAsync(string guildId)
		{
			// Requires a finished login. The member's roles and the guild's roles and owner are
			// fetched first because the permission check needs both; the first failing call's
			// status is returned unchanged.
			var memberResult = await this.GetGuildMemberInfoAsync(guildId, _currentUser.Id);
			if (!memberResult.Key.Success)
			{
				return new KeyValuePair<ApiStatus, List<DiscordChannel>>(memberResult.Key, null);
			}

			var guildResult = await this.GetGuildAsync(guildId);
			if (!guildResult.Key.Success)
			{
				return new KeyValuePair<ApiStatus, List<DiscordChannel>>(guildResult.Key, null);
			}

			var url = kDiscordUrlPrefix + string.Format(kDiscordUrlListChannels, guildId);
			var result = await _apiRequest.GetAsync(url);
			if (!result.Key.Success || string.IsNullOrEmpty(result.Value.Body))
			{
				return new KeyValuePair<ApiStatus, List<DiscordChannel>>(result.Key, null);
			}

			try
			{
				var channels = JsonUtils.Deserialize<DiscordChannel[]>(result.Value.Body);
				// Only text channels where the user can view and send come back, each marked as
				// text-only or file-capable.
				var returnValue = DiscordApiUtils.GetChannelsWithUserPostPermissions(guildResult.Value, memberResult.Value, channels);

				return new KeyValuePair<ApiStatus, List<DiscordChannel>>(result.Key, returnValue);
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx($"Failed to parse a Discord channels response", ex);
			}

			var status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
			return new KeyValuePair<ApiStatus, List<DiscordChannel>>(status, null);
		}

		public void SetToken(string token)
		{
			// Clearing first discards the old token even when the new one is empty; an empty token
			// leaves the instance disconnected without notifying the delegate.
			Clear();

			if (string.IsNullOrEmpty(token))
			{
				return;
			}

			_currentToken = token;
			// Not awaited: the login result arrives only through the delegate callbacks.
			StartLoginAsync();
		}

		public async Task<KeyValuePair<ApiStatus, DiscordMessage>> SendMessageAsync(string channelId, string content)
		{
			try
			{
				var id = new Id64Generator(0, 0);
				// The first id from a fresh generator serves as the message nonce.
				var nonce = id.Take(1).ToArray()[0];
				// JavaScriptStringEncode escapes quotes, backslashes and control characters so the
				// content cannot break the JSON template.
				var jsonContent = string.Format(kDiscordMessageFormat, HttpUtility.JavaScriptStringEncode(content), nonce);

				var url = kDiscordUrlPrefix + String.Format(kDiscordUrlSendMessage, channelId);
				var result = await _apiRequest.PostAsync(url, jsonContent);
				if (!result.Key.Success || string.IsNullOrEmpty(result.Value.Body))
				{
					return new KeyValuePair<ApiStatus, DiscordMessage>(result.Key, null);
				}

				// The channel is fetched after posting because its guild id is needed for the
				// message link; guild 1, channel 2, message 3 yields the path 1/2/3.
				url = kDiscordUrlPrefix + String.Format(kDiscordUrlGetChannel, channelId);
				var getChannelInfoResult = await _apiRequest.GetAsync(url);
				if (!getChannelInfoResult.Key.Success)
				{
					return new KeyValuePair<ApiStatus, DiscordMessage>(getChannelInfoResult.Key, null);
				}

				var discordChannel = JsonUtils.Deserialize<DiscordChannel>(getChannelInfoResult.Value.Body);
				var discordMessage = JsonUtils.Deserialize<DiscordMessage>(result.Value.Body);
				discordMessage.ChannelUrl = string.Format(kDiscordChannelMessageUrlFormat, discordChannel.GuildId, discordChannel.Id, discordMessage.Id);
				return new KeyValuePair<ApiStatus, DiscordMessage>(result.Key, discordMessage);
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx("Failed to send message to Discord server", ex);
			}

			var status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
			return new KeyValuePair<ApiStatus, DiscordMessage>(status, null);
		}

		public async Task<KeyValuePair<ApiStatus, DiscordMessage>> SendFileAsync(FileInfo asset, string channelId, string content)
		{
			try
			{
				_logger.LogInfo($"Sending file to Discord channel {channelId} - {asset.FullName} ...");
				// FileShare.ReadWrite lets the file be read even while another handle has it open
				// for writing.
				using (FileStream fs = new FileStream(asset.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					// The whole file is held in memory, and its length is cast to int for the
					// buffer and the form part.
					byte[] bytes = new byte[fs.Length];
					fs.Read(bytes, 0, (int)fs.Length);

					var form = new MultipartFormDataContent();
					form.Add(new StringContent(content), "content");
					form.Add(new StringContent("false"), "tts");
					form.Add(new ByteArrayContent(bytes, 0, (int)fs.Length), "file", asset.Name);

					var url = kDiscordUrlPrefix + string.Format(kDiscordUrlSendMessage, channelId);
					var result = await _apiRequest.SubmitFormAsync(url, form, true);

                    // Only an empty response body stops here; any non-empty body goes on to the
                    // channel lookup and parsing.
                    if (string.IsNullOrEmpty(result.Value))
                    {
                        return new KeyValuePair<ApiStatus, DiscordMessage>(result.Key, null);
                    }

                    url = kDiscordUrlPrefix + String.Format(kDiscordUrlGetChannel, channelId);
					var getChannelInfoResult = await _apiRequest.GetAsync(url);
					if (!getChannelInfoResult.Key.Success)
					{
						return new KeyValuePair<ApiStatus, DiscordMessage>(getChannelInfoResult.Key, null);
					}

					var discordChannel = JsonUtils.Deserialize<DiscordChannel>(getChannelInfoResult.Value.Body);
					// Parse errors here and below fall through to the catch and an UnknownError
					// status.
					var discordMessage = JsonUtils.Deserialize<DiscordMessage>(result.Value);
					discordMessage.ChannelUrl = string.Format(kDiscordChannelMessageUrlFormat, discordChannel.GuildId, discordChannel.Id, discordMessage.Id);
					return new KeyValuePair<ApiStatus, DiscordMessage>(result.Key, discordMessage);
				}
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx("Failed to send file to Discord server", ex);
			}

			var status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
			return new KeyValuePair<ApiStatus, DiscordMessage>(status, null);
		}

		public string GetToken()
		{
			return _currentToken;
		}

		public void Disconnect()
		{
			// Keeps repeated calls from raising OnLoggedOut more than once.
			if (_disconnected)
			{
				return;
			}

			Clear();
			// Clearing the user makes a later GetGuildChannelsAsync fail until the next login
			// succeeds.
			_currentUser = null;
			_delegate.OnLoggedOut();
		}

		private void Clear()
		{
			_currentToken = string.Empty;
			_disconnected = true;
		}

		private async void StartLoginAsync()
		{
			_delegate.OnLoggingIn();
			// Marked connected before the request so that a failed login reaches the real
			// Disconnect path and the delegate sees OnLoggedOut.
			_disconnected = false;

			var result = await this.GetUserInfoAsync();
			if (!result.Key.Success)
			{
				Disconnect();
				return;
			}

			_currentUser = result.Value;
			// The delegate gets the same user object that is stored, with its avatar already
			// turned into a full address.
			_delegate.OnLoggedIn(result.Value);
		}
	}

	/// <summary>
	/// JSON model of a Discord user; after GetUserInfoAsync, Avatar holds an image address instead
	/// of the raw hash.
	/// </summary>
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

		[JsonProperty("avatar")]
		public string Avatar { get; set; }

		[JsonProperty("verified")]
		public bool Verified { get; set; }

		public override string ToString()
		{
			// Username "ann" with discriminator 7 prints as "ann#7".
			return $"{Username}#{Discriminator}";
		}

		public DiscordUser() { }
	}
}

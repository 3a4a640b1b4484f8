/*
 * Works out, from the guild's roles, the member's roles and each channel's overwrites, which text
 * channels the user may post in. It follows Discord's layered rule: guild base permissions first,
 * then channel overwrites for everyone, then roles, then the member.
 */
using IxneVia.Client.BL.DiscordAdapters.Api;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.BL.SocialAdapters.DiscordAdapters.Api
{
	internal static class DiscordApiUtils
	{
		/// <summary>
		/// Single permission bits checked against the computed mask; an administrator result is
		/// replaced by kAllPermissions.
		/// </summary>
		private const uint kAdministratorPermission = 8;
		private const uint kViewChannelPermission = 1024;
		private const uint kSendMessagesPermission = 2048;
		private const uint kAttachFilesPermission = 32768;
		private const uint kAllPermissions = 2146958591;

		public static List<DiscordChannel> GetChannelsWithUserPostPermissions(DiscordGuild guild, DiscordGuildMember guildMember, DiscordChannel[] channels)
		{
			var returnValue = new List<DiscordChannel>();
			// Type 0 picks text channels only; each one's permission is reset to None before it is
			// checked.
			foreach (var channel in channels.Where(x => x.Type == 0))
			{
				channel.UserPostPermission = DiscordChannel.PostPermission.None;
				var permissions = computePermissions(guildMember, guild, channel);
                // Viewing and sending are both needed to list a channel, and attaching files then
                // upgrades it from Text to File.
                if (((permissions & kViewChannelPermission) > 0) && (permissions & kSendMessagesPermission) == kSendMessagesPermission)
                {
                    channel.UserPostPermission = DiscordChannel.PostPermission.Text;
                    if ((permissions & kAttachFilesPermission) == kAttachFilesPermission)
                    {
                        channel.UserPostPermission = DiscordChannel.PostPermission.File;
                    }
                    returnValue.Add(channel);
                }
			}
			return returnValue;
		}

		private static uint computePermissions(DiscordGuildMember member, DiscordGuild guild, DiscordChannel channel)
		{
			var basePermissions = computeBasePermissions(member, guild);
			return computeOverwritePermissions(basePermissions, member, guild, channel);
		}

		#region https://discordapp.com/developers/docs/topics/permissions#computing-permissions
		private static uint computeBasePermissions(DiscordGuildMember member, DiscordGuild guild)
		{
			uint returnValue = 0;
			// The guild owner gets every permission regardless of roles.
			if (guild.OwnerId == member.User.Id)
			{
				return kAllPermissions;
			}

			// The everyone role has the guild's own id and supplies the base mask; First throws if
			// the guild lists no such role.
			returnValue = guild.Roles.Where(x => x.Id == guild.Id).First().Permissions;
			foreach (var role in member.Roles)
			{
				var guildRole = guild.Roles.Where(x => x.Id == role).FirstOrDefault();
				// Role ids the guild does not list add nothing.
				returnValue |= guildRole != null ? guildRole.Permissions : 0;
			}

			if ((returnValue & kAdministratorPermission) == kAdministratorPermission)
			{
				return kAllPermissions;
			}
			return returnValue;
		}

		private static uint computeOverwritePermissions(uint basePermissions, DiscordGuildMember member, DiscordGuild guild, DiscordChannel channel)
		{
			// An administrator base skips overwrites, so no channel deny can take anything away.
			if ((basePermissions & kAdministratorPermission) == kAdministratorPermission)
			{
				return kAllPermissions;
			}

			var returnValue = basePermissions;
			// Order matters: each later layer overrides the earlier one, e.g. a base with send
			// (2048), an everyone deny of 2048 and a role allow of 2048 ends with send set.
			var everyoneOverwrite = channel.Permissions.Where(x => x.Id == guild.Id).FirstOrDefault();
			if (everyoneOverwrite != null)
			{
				returnValue &= ~everyoneOverwrite.Deny;
				returnValue |= everyoneOverwrite.Allow;
			}

			uint allow = 0;
			uint deny = 0;
			foreach (var role in member.Roles)
			{
				var overwrite = channel.Permissions.Where(x => x.Id == role).FirstOrDefault();
				if (overwrite != null)
				{
					allow |= overwrite.Allow;
					deny |= overwrite.Deny;
				}
			}
			// Role overwrites are merged first and applied together, so one role's allow beats
			// another role's deny.
			returnValue &= ~deny;
			returnValue |= allow;

			// The member's own overwrite comes last and has the final say.
			var memberOverwrite = channel.Permissions.Where(x => x.Id == member.User.Id).FirstOrDefault();
			if (memberOverwrite != null)
			{
				returnValue &= ~memberOverwrite.Deny;
				returnValue |= memberOverwrite.Allow;
			}

			return returnValue;
		}
		#endregion https://discordapp.com/developers/docs/topics/permissions#computing-permissions
	}
}

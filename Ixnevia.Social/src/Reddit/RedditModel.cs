/*
 * Declares the Reddit social model as a subclass of SocialModel that adds no members of its own.
 */
using Newtonsoft.Json;
using Ixnevia.Notifications;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Login;
using Ixnevia.Social.Reddit;
using Ixnevia.Social.Reddit.Api;
using Ixnevia.Video;
using IxneVia.BL.Interfaces.Enums.Social;

namespace Ixnevia.Social.Reddit
{
	public class RedditModel : SocialModel
	{
	}
}

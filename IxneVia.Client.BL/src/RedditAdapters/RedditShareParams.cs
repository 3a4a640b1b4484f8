/*
 * Immutable bundle of everything one Reddit share needs: the media file, target subreddit, title
 * and description, plus an optional trim segment, game data, tags and metadata. The setters are
 * private, so a handler that needs a different asset builds a new instance.
 */
using System.IO;
using System.Linq;
using ODKv2API;

namespace IxneVia.Client.BL.RedditAdapters {
	public class RedditShareParams {
		public RedditShareParams(FileInfo asset, string subreddit, string title, string description,
			VideoCompositionSegment trimming = null, int? gameClassId = null, string gameTitle = null, string[] tags = null,
			object metadata = null)
		{
			Asset = asset;
			Subreddit = subreddit;
			Title = title;
			Description = description;
			Trimming = trimming;
			GameClassId = gameClassId;
			GameTitle = gameTitle;
			Tags = RemoveNullTags(tags);
			Metadata = metadata;
		}

		public FileInfo Asset { get; private set; }
		public string Title { get; private set; }
		public string Description { get; private set; }
		public string Subreddit { get; private set; }
		public VideoCompositionSegment Trimming { get; private set; }
		public int? GameClassId { get; private set; }
		public string GameTitle { get; private set; }
		public string[] Tags { get; private set; }
		public object Metadata { get; private set; }

		private string[] RemoveNullTags(string[] tags)
		{
			if (tags == null) {
				return null;
			}
			// Drops null and empty entries, so {"a", null, ""} becomes {"a"}; a null array stays
			// null instead of becoming empty.
			return tags.Where(tag => !string.IsNullOrEmpty(tag)).ToArray();
		}
	}
}

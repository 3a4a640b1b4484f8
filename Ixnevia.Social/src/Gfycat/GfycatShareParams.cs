/*
 * Share parameters for Gfycat: the common params plus the Gfycat create options, and a flag that
 * marks the asset as a temporary trimmed copy.
 */
using Ixnevia.Social.Common.Share;
using Ixnevia.Social.Common.Video;
using System.IO;

namespace Ixnevia.Social.Gfycat
{
	public class GfycatShareParams : CommonShareParams
	{
		public GfycatCreateParams ApiParams { get; set; }

		/// <summary>
		/// Set only on params built by TrimVideo; DeleteTrimmedVideo deletes the asset only when
		/// this is true.
		/// </summary>
		public bool VideoTrimmed { get; set; }

		public GfycatShareParams()
		{
		}

		/// <summary>
		/// The base title comes from apiParams and is null when apiParams is null.
		/// </summary>
		public GfycatShareParams(FileInfo asset, GfycatCreateParams apiParams) : base(asset, apiParams?.Title, false)
		{
			ApiParams = apiParams;
		}
	}
}

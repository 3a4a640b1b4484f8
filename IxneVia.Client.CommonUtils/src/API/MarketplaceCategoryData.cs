/*
 * Data holders for marketplace responses. Each *Result type pairs its payload with an eAPIResult,
 * and MarketplaceResult gathers categories, developers, add-ins and add-in visuals in one object.
 */
namespace IxneVia.Client.API
{
	public class MarketplaceAddInVisualData
	{
		public string PackageId { get; set; }

		public bool IsWide { get; set; }
	}

	public class MarketplaceCategoryDataResult
	{
		public MarketplaceCategoryData[] Categories;

		public eAPIResult Result;
	}

	public class MarketplaceDeveloperData
	{
		/// <summary>
		/// Id, Name and AddInIds can be set only inside this assembly, while AddIns stays publicly
		/// settable.
		/// </summary>
		public string Id { get; internal set; }

		public string Name { get; internal set; }

		public string[] AddInIds { get; internal set; }

		public MarketplaceAddInData[] AddIns { get; set; }
	}

	public class MarketplaceDeveloperDataResult
	{
		public MarketplaceDeveloperData DeveloperData;

		public eAPIResult Result;
	}

	public class MarketplaceResult
	{
		public MarketplaceCategoryData[] Categories { get; set; }

		public MarketplaceDeveloperData[] Developers { get; set; }

		public MarketplaceAddInData[] AddIns { get; set; }

		public MarketplaceAddInVisualData[] AddInVisuals { get; set; }

		public eAPIResult APIResult;
	}
}

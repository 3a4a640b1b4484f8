using System.Collections.Generic;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Framework.Settings;

/// <summary>
/// Data kept between runs to save downloads: the last-modified stamps of the server's data files,
/// the cached promotions and the ids of promotion messages already shown.
/// </summary>
public class SettingsPageCache : SettingsPage, ISettingsPageCache
{
	private NotifiableSettingsProperty<string> m_PackageDataFileLastModified = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_DisabledInjectionDataFileLastModified = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<List<PromotionsCampaignCacheData>> m_PromotionsData = new NotifiableSettingsProperty<List<PromotionsCampaignCacheData>>(null);

	private NotifiableSettingsProperty<List<string>> m_UniqueMessageIdsShowen = new NotifiableSettingsProperty<List<string>>(new List<string>());

	public SettingsPageCache(Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase)
		: base(i_Dispatcher, i_AppSettingsBase)
	{
	}

	public NotifiableSettingsProperty<string> PackageDataFileLastModified
	{
		get { return m_PackageDataFileLastModified; }
	}

	public NotifiableSettingsProperty<string> DisabledInjectionDataFileLastModified
	{
		get { return m_DisabledInjectionDataFileLastModified; }
	}

	public NotifiableSettingsProperty<List<PromotionsCampaignCacheData>> PromotionsData
	{
		get { return m_PromotionsData; }
	}

	public NotifiableSettingsProperty<List<string>> UniqueMessageIdsShowen
	{
		get { return m_UniqueMessageIdsShowen; }
	}
}

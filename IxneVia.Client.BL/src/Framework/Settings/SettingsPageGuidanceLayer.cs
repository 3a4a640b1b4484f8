using System.Windows.Threading;
using IxneVia.BL.Interfaces.Framework.Settings;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Framework.Settings;

/// <summary>
/// Which first-use hints the user has already seen or dismissed.
/// </summary>
public class SettingsPageGuidanceLayer : SettingsPage
{
	private NotifiableSettingsProperty<bool> m_GuidanceLayerHint_DockCustomize_Handled = new NotifiableSettingsProperty<bool>(false);

	private NotifiableSettingsProperty<bool> m_GuidanceLayerHint_MusicPlayerInitialShow_Handled = new NotifiableSettingsProperty<bool>(false);

	private NotifiableSettingsProperty<bool> m_GuidanceLayer_AppstoreGuidance_Handled = new NotifiableSettingsProperty<bool>(false);

	private NotifiableSettingsProperty<bool> m_GuidanceLayer_GamesStoreGuidance_Handled = new NotifiableSettingsProperty<bool>(false);

	private NotifiableSettingsProperty<bool> m_GuidanceLayer_IxneviaSignup_Activated = new NotifiableSettingsProperty<bool>(false);

	private NotifiableSettingsProperty<bool> m_GuidanceLayer_IxneviaSignup_Handled = new NotifiableSettingsProperty<bool>(false);

	public SettingsPageGuidanceLayer(Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase)
		: base(i_Dispatcher, i_AppSettingsBase)
	{
	}

	public NotifiableSettingsProperty<bool> GuidanceLayerHint_DockCustomize_Handled
	{
		get { return m_GuidanceLayerHint_DockCustomize_Handled; }
	}

	public NotifiableSettingsProperty<bool> GuidanceLayerHint_MusicPlayerInitialShow_Handled
	{
		get { return m_GuidanceLayerHint_MusicPlayerInitialShow_Handled; }
	}

	public NotifiableSettingsProperty<bool> GuidanceLayer_AppstoreGuidance_Handled
	{
		get { return m_GuidanceLayer_AppstoreGuidance_Handled; }
	}

	public NotifiableSettingsProperty<bool> GuidanceLayer_GamesStoreGuidance_Handled
	{
		get { return m_GuidanceLayer_GamesStoreGuidance_Handled; }
	}

	public NotifiableSettingsProperty<bool> GuidanceLayer_IxneviaSignup_Activated
	{
		get { return m_GuidanceLayer_IxneviaSignup_Activated; }
	}

	public NotifiableSettingsProperty<bool> GuidanceLayer_IxneviaSignup_Handled
	{
		get { return m_GuidanceLayer_IxneviaSignup_Handled; }
	}
}

/*
 * Settings page holding one flag, BeepOnUserWasActive, which starts false. Its constructor only
 * forwards the dispatcher and the settings store to SettingsPage.
 */
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Framework.Settings;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Framework.Settings;

public class SettingsPageTesting : SettingsPage
{
	private NotifiableSettingsProperty<bool> m_BeepOnUserWasActive = new NotifiableSettingsProperty<bool>(defaultValue: false);

	public NotifiableSettingsProperty<bool> BeepOnUserWasActive => m_BeepOnUserWasActive;

	public SettingsPageTesting(Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase)
		: base(i_Dispatcher, i_AppSettingsBase)
	{
	}
}

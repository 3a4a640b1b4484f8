/*
 * Pairs a widget id with a time; SettingsPageStats.UniqueWidgetsOpenTimes lists these.
 */
using System;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.BL.Framework.Settings;

public class WidgetToLastUniqueVisibleTime
{
	public string WidgetId { get; set; }

	public DateTime LastAnalyticsSendTime { get; set; }
}

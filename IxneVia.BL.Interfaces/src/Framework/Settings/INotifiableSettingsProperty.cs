/*
 * Settings property that can return its handler delegates as an array.
 */
using System;
using IxneVia.BL.Interfaces.Framework.Settings;

namespace IxneVia.BL.Interfaces.Framework.Settings
{
	public interface INotifiableSettingsProperty
	{
		Delegate[] getHandlers();
	}
}

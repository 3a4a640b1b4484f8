/*
 * A settings property with its own PropertyChanged event whose subscribers can be listed.
 */
using System;
using System.ComponentModel;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.BL.Interfaces.Framework.Settings
{
	public class NotifiableSettingsProperty<T> : SettingsProperty<T>, INotifyPropertyChanged, INotifiableSettingsProperty
	{
		/// <summary>
		/// Hides the inherited member of this name, so only handlers attached through this type's
		/// event are here.
		/// </summary>
		public new event PropertyChangedEventHandler PropertyChanged;

		public NotifiableSettingsProperty(T defaultValue)
			: base(defaultValue)
		{
		}

		/// <summary>
		/// Returns an empty array rather than null when nothing is subscribed.
		/// </summary>
		public Delegate[] getHandlers()
		{
			if (this.PropertyChanged == null)
			{
				return new Delegate[0];
			}
			return this.PropertyChanged.GetInvocationList();
		}
	}
}

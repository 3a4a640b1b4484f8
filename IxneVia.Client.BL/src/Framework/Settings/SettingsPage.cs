using System;
using System.ComponentModel;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Framework.Settings;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Framework.Settings
{
    /// <summary>
    /// A settings page of the client: tells the handlers of its notifiable properties about a
    /// change, on the binding dispatcher's thread.
    /// </summary>
    public class SettingsPage : SettingsPageBase
    {
        private readonly Dispatcher m_Dispatcher;

        /// <param name="i_Dispatcher">The binding dispatcher</param>
        /// <param name="i_AppSettingsBase">The application settings which this page is part of</param>
        public SettingsPage(Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase)
            : base(i_AppSettingsBase)
        {
            m_Dispatcher = i_Dispatcher;
        }

        protected Dispatcher Dispatcher
        {
            get { return m_Dispatcher; }
        }

        protected override void propertyChanged(SettingsProperty i_Property)
        {
            base.propertyChanged(i_Property);
            INotifiableSettingsProperty notifiable = i_Property as INotifiableSettingsProperty;
            if (notifiable == null)
            {
                return;
            }

            PropertyChangedEventArgs args = new PropertyChangedEventArgs("Value");
            foreach (Delegate handler in notifiable.getHandlers())
            {
                PropertyChangedEventHandler propertyChangedHandler = (PropertyChangedEventHandler)handler;
                if (m_Dispatcher == null || m_Dispatcher.CheckAccess())
                {
                    propertyChangedHandler(i_Property, args);
                }
                else
                {
                    m_Dispatcher.BeginInvoke(propertyChangedHandler, i_Property, args);
                }
            }
        }
    }
}

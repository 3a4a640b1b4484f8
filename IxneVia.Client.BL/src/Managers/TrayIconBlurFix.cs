using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// Keeps a tray icon sharp: Windows scales the icon's largest image down to the tray's size,
    /// which blurs it, so the tray is given the icon's image of the tray's own size (the system's
    /// small icon size), again whenever the display settings (and so the DPI) change.
    /// </summary>
    public sealed class TrayIconBlurFix : IDisposable
    {
        private readonly NotifyIcon m_NotifyIcon;
        private Icon m_Icon;
        private Icon m_SizedIcon;

        public TrayIconBlurFix(NotifyIcon i_NotifyIcon, Icon i_Icon)
        {
            m_NotifyIcon = i_NotifyIcon;
            SystemEvents.DisplaySettingsChanged += onDisplaySettingsChanged;
            Icon = i_Icon;
        }

        /// <summary>The icon as the app gave it; setting it gives the tray its image of the tray's size.</summary>
        public Icon Icon
        {
            get { return m_Icon; }
            set
            {
                m_Icon = value;
                apply();
            }
        }

        private void onDisplaySettingsChanged(object sender, EventArgs e)
        {
            apply();
        }

        private void apply()
        {
            if (m_Icon == null)
            {
                return;
            }
            Icon previous = m_SizedIcon;
            m_SizedIcon = new Icon(m_Icon, SystemInformation.SmallIconSize);
            m_NotifyIcon.Icon = m_SizedIcon;
            previous?.Dispose();
        }

        public void Dispose()
        {
            SystemEvents.DisplaySettingsChanged -= onDisplaySettingsChanged;
            m_SizedIcon?.Dispose();
            m_SizedIcon = null;
        }
    }
}

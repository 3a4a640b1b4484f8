/*
 * Code-behind for a media-player window. It passes its visibility changes on to listeners of a
 * static event, and before closing it saves general settings and turns video playback off. It also
 * gives the taskbar the identity, name and icon to show. The visibility handler is attached in the
 * constructor and detached in OnClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils.Taskbar;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.UserControls;
using IxneVia.Client.Core.Utils;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Interaction logic for WindowMediaPlayer.xaml
    /// </summary>
    public partial class WindowMediaPlayer : WindowBase
    {
        public static readonly System.Type s_ThisType = typeof(WindowMediaPlayer);

        /// <summary>
        /// This event is static, so subscribers hear about the visibility changes of any instance
        /// without holding a reference to it, and they receive that window as sender.
        /// </summary>
        public static event DependencyPropertyChangedEventHandler MediaPlayerVisibleChanged;

        public WindowMediaPlayer()
        {
            InitializeComponent();
            this.IsVisibleChanged += WindowMediaPlayer_IsVisibleChanged;

        }
        private void WindowMediaPlayer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any exception a subscriber throws is caught and dropped, so it does not leave this
            // visibility handler.
            try
            {
                MediaPlayerVisibleChanged?.Invoke(sender, e);
            }
            catch
            {
            }
        }
        protected override void CloseWindowCommandExecuted()
        {
            SettingsBL.StaticGeneral.SaveAsync();

            _UserControlMediaPlayer.IsVideoPlaying = false;

            base.CloseWindowCommandExecuted();
        }

        protected override TaskbarWindowOptions GetWindowTaskbarOptions()
        {
            // The same UID is reported to the taskbar and is also used to look up the extension
            // whose TaskbarIcon gives the icon. If no extension is found, IconPath is null.
            string myFileUID = "lnhebboianabbebhnpoodokcdcnmikacoeijpjfe";

            return new TaskbarWindowOptions
            {
                UID = myFileUID,
                Name = "Ixnevia Video Capture",
                IconPath = LoginSession.Instance.ExtensionDataManager.GetExtension(myFileUID)?.TaskbarIcon,
            };
        }
        protected override void OnClosed(EventArgs e)
        {
            this.IsVisibleChanged -= WindowMediaPlayer_IsVisibleChanged;
            base.OnClosed(e);
        }
    }
}

namespace IxneVia.Client.Core.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using IxneVia.BL.Interfaces.Enums;

    /// <summary>
    /// A social network share button that carries its network's sharing status for the displayed
    /// media element; ActionHandleNetworkSharingButtonClicked acts on a click by that status.
    /// </summary>
    public class ButtonSocialNetworkSharing : Button
    {
        private static readonly Type s_thisType = typeof(ButtonSocialNetworkSharing);

        /// <summary>
        /// A network nothing was shared to yet (Idle, as a media element's statuses start), and the
        /// button with no element, can share now.
        /// </summary>
        public static readonly DependencyProperty SharingStatusProperty = DependencyProperty.Register(nameof(SharingStatus), typeof(eSharingStatus), s_thisType,
            new PropertyMetadata(eSharingStatus.CanShareNow, null, (d, value) => (eSharingStatus)value == eSharingStatus.Idle ? eSharingStatus.CanShareNow : value));

        public eSharingStatus SharingStatus
        {
            get { return (eSharingStatus)GetValue(SharingStatusProperty); }
            set { SetValue(SharingStatusProperty, value); }
        }
    }
}

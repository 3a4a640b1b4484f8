/*
 * Shows the avatar image area only while an image is set. The AvatarImage change callback and the
 * constructor both call UpdateStatus, which collapses _imageHolder when the value is null and
 * makes it visible otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxneVia.Client.Core.UserControls
{
    public partial class UserControlAvatarNotification
    {
        #region Consts

        // A shortcut to this type
        private static readonly System.Type s_thisType = typeof(UserControlAvatarNotification);

        #endregion // Consts


        #region DependencyProperty

        public static readonly DependencyProperty AvatarImageProperty =
            DependencyProperty.Register("AvatarImage", typeof(ImageSource), s_thisType,
                new PropertyMetadata(null, AvatarImage_Changed)
            );


        #endregion // DependencyProperty

        #region Ctor

        public UserControlAvatarNotification()
        {
            InitializeComponent();
            // This has to run after InitializeComponent, because that call creates _imageHolder.
            // With the default null image, the holder starts collapsed.
            UpdateStatus();
        }

        #endregion // Ctor

        #region Avatar
        /// <summary>
        /// WPF calls this for each instance whose AvatarImage value changes. The cast holds because
        /// the property is registered on this type.
        /// </summary>
        private static void AvatarImage_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UserControlAvatarNotification)d).UpdateStatus();
        }

        private void UpdateStatus()
        {
            _imageHolder.Visibility = AvatarImage == null ? Visibility.Collapsed : Visibility.Visible;
        }

        public ImageSource AvatarImage
        {
            get
            {
                return (ImageSource)GetValue(AvatarImageProperty);
            }
            set
            {
                SetValue(AvatarImageProperty, value);
            }
        }
        #endregion // Avatar
    }
}

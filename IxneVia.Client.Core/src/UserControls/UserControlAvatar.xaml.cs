/*
 * Avatar control whose image holder is visible only while AvatarImage is non-null and is collapsed
 * otherwise. The constructor applies this rule once after the XAML loads, and the property's
 * change callback applies it again on each later change.
 */
using System.Windows;
using System.Windows.Media;

namespace IxneVia.Client.Core.UserControls
{
    public partial class UserControlAvatar
    {
        private static readonly System.Type s_thisType = typeof(UserControlAvatar);

        public static readonly DependencyProperty AvatarImageProperty = DependencyProperty.Register("AvatarImage", typeof(ImageSource), s_thisType, new PropertyMetadata(null, AvatarImage_Changed));

        private static void AvatarImage_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UserControlAvatar)d).UpdateStatus();
        }

        public UserControlAvatar()
        {
            InitializeComponent();
            // UpdateStatus reads _imageHolder, so it must run after InitializeComponent has
            // created it.
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            _imageHolder.Visibility = AvatarImage == null
                                               ? Visibility.Collapsed
                                               : Visibility.Visible;
        }

        public ImageSource AvatarImage
        {
            get { return (ImageSource)GetValue(AvatarImageProperty); }
            set { SetValue(AvatarImageProperty, value); }
        }
    }

}

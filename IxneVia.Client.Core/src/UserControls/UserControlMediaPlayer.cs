using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.UserControls
{
    /// <summary>
    /// The player area of the media gallery window; IsVideoPlaying tells (and stops) whether a
    /// video is playing in it.
    /// </summary>
    public class UserControlMediaPlayer : UserControl
    {
        public static readonly DependencyProperty IsVideoPlayingProperty =
            DependencyProperty.Register("IsVideoPlaying", typeof(bool), typeof(UserControlMediaPlayer), new PropertyMetadata(false));

        public bool IsVideoPlaying
        {
            get { return (bool)GetValue(IsVideoPlayingProperty); }
            set { SetValue(IsVideoPlayingProperty, value); }
        }
    }
}

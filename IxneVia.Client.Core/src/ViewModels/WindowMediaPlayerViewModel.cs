using System.Windows;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The media gallery window's view model: the picture or video it shows, which its share
    /// buttons share (ActionHandleNetworkSharingButtonClicked).
    /// </summary>
    public class WindowMediaPlayerViewModel : BaseWindowViewModel
    {
        public static readonly DependencyProperty ElementDisplayedProperty =
            DependencyProperty.Register("ElementDisplayed", typeof(IMediaElement), typeof(WindowMediaPlayerViewModel));

        public WindowMediaPlayerViewModel()
            : base("WindowMediaPlayer")
        {
        }

        public IMediaElement ElementDisplayed
        {
            get { return (IMediaElement)GetValue(ElementDisplayedProperty); }
            set { SetValue(ElementDisplayedProperty, value); }
        }
    }
}

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// Shows messages one after another; IsTickerIdle is true while it has nothing to show.
    /// </summary>
    public class ControlMessageTicker : ContentControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True while no message is shown.
        /// </summary>
        public bool IsTickerIdle => Content == null;

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if ((oldContent == null) != (newContent == null))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsTickerIdle)));
            }
        }
    }
}

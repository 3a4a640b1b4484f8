using System.ComponentModel;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// One IM service in the multi-IM window's service selector: checked services get a tab.
    /// </summary>
    public class IMServiceSelectorViewModel : INotifyPropertyChanged
    {
        private bool m_IsChecked;

        public IMServiceSelectorViewModel(eIMServiceID i_IMServiceID)
        {
            IMServiceID = i_IMServiceID;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public eIMServiceID IMServiceID { get; }

        public bool IsChecked
        {
            get { return m_IsChecked; }
            set
            {
                if (m_IsChecked != value)
                {
                    m_IsChecked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
                }
            }
        }
    }
}

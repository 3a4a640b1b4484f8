/*
 * Holds a URL and raises PropertyChanged for Url only when the assigned string differs, so
 * redundant sets do not refresh bindings.
 */
using System;
using System.ComponentModel;

namespace IxneVia.Client.BL.ObjectModel
{
    public class NavigationItem : INotifyPropertyChanged
    {
        private String m_Url;

        public event PropertyChangedEventHandler PropertyChanged;

        private void invokePropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public string Url
        {
            get
            {
                return m_Url;
            }
            set
            {
                if (m_Url != value)
                {
                    m_Url = value;
                    invokePropertyChanged(new PropertyChangedEventArgs("Url"));
                }
            }
        }
    }
}

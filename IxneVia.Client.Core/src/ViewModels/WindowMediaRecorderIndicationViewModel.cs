using System;
using System.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// State of the recording indication shown over the game: what it shows, the screen corner it
    /// sits in, whether a preloader spins, and whether the indication itself may be recorded.
    /// </summary>
    public class WindowMediaRecorderIndicationViewModel : BaseWindowViewModel
    {
        public static readonly DependencyProperty ShouldRecordWindowProperty =
            DependencyProperty.Register("ShouldRecordWindow", typeof(bool), typeof(WindowMediaRecorderIndicationViewModel), new PropertyMetadata(false));

        private eRecordingIndicationState m_State = eRecordingIndicationState.Invisible;
        private HorizontalAlignment m_LayoutHorizontalAlignment = HorizontalAlignment.Right;
        private VerticalAlignment m_LayoutVerticalAlignment = VerticalAlignment.Top;
        private bool m_ShouldShowPreloader;

        public WindowMediaRecorderIndicationViewModel()
            : base("WindowMediaRecorderIndication")
        {
        }

        public bool ShouldRecordWindow
        {
            get { return (bool)GetValue(ShouldRecordWindowProperty); }
            set { SetValue(ShouldRecordWindowProperty, value); }
        }

        public eRecordingIndicationState State
        {
            get { return m_State; }
            set { setField(ref m_State, value, nameof(State)); }
        }

        public HorizontalAlignment LayoutHorizontalAlignment
        {
            get { return m_LayoutHorizontalAlignment; }
            set { setField(ref m_LayoutHorizontalAlignment, value, nameof(LayoutHorizontalAlignment)); }
        }

        public VerticalAlignment LayoutVerticalAlignment
        {
            get { return m_LayoutVerticalAlignment; }
            set { setField(ref m_LayoutVerticalAlignment, value, nameof(LayoutVerticalAlignment)); }
        }

        public bool ShouldShowPreloader
        {
            get { return m_ShouldShowPreloader; }
            set { setField(ref m_ShouldShowPreloader, value, nameof(ShouldShowPreloader)); }
        }

        private void setField<T>(ref T r_Field, T i_Value, string i_PropertyName)
        {
            if (Equals(r_Field, i_Value))
            {
                return;
            }

            r_Field = i_Value;
            OnPropertyChanged(i_PropertyName);
        }
    }
}

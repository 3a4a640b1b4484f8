using IxneVia.Client.Core.Commands;
using ActionType =System.Action<string>;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowFolderPickerViewModel : BaseWindowViewModel
    {
        public delegate void ButtonCallback(string i_Path);
        public ButtonCallback ButtonOKCallback { get; set; }
        public ButtonCallback ButtonCancelCallback { get; set; }

        public WindowFolderPickerViewModel()
            : base("WindowFolderPicker", false)
        {
            CloseWindowSequence = eCloseWindowSequence.Close;
        }
    }
}

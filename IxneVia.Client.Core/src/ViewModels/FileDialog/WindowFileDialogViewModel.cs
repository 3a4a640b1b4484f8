/*
 * Hosts a file dialog view model in a window named "WindowFileDialog"; on closing, the base
 * handling runs first and then the dialog is told its window is closing.
 */
namespace IxneVia.Client.Core.ViewModels.FileDialog
{
	public class WindowFileDialogViewModel : BaseWindowViewModel
	{
        public FileDialogViewModel FileDialog { get; private set; }

		public WindowFileDialogViewModel() : base("WindowFileDialog")
		{
			this.CloseWindowSequence = eCloseWindowSequence.Close;
            this.FileDialog = new FileDialogViewModel(this);
		}

        internal override void OnWindowClosing()
        {
            base.OnWindowClosing();
            this.FileDialog.OnHostWindowClosing();
        }
    }
}

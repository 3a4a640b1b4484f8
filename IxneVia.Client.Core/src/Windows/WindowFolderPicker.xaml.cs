using System;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Represents a UI which allows The user to choose a folder (or a file).
    /// </summary>
    public partial class WindowFolderPicker : WindowBase
    {

        private IxneVia.Client.Core.ViewModels.WindowFolderPickerViewModel m_VM;


        /// <summary>
        /// Tells OnClosed whether OK or Cancel already ran, so a close by any other route still
        /// fires the cancel callback once.
        /// </summary>
        bool anyButtonClicked = false ; 

        /// <summary>
        /// Initializes the picker with the given path, showing no files.
        /// </summary>
        /// <param name="i_InitialPath"></param>
        /// <param name="i_CheckForAdminRightsOnSelectedFolder"></param>
        public void Initialize(string i_InitialPath, bool i_CheckForAdminRightsOnSelectedFolder)
        {
            this.Initialize(i_InitialPath, string.Empty, i_CheckForAdminRightsOnSelectedFolder);
        }

        /// <summary>
        /// Same as previous, without checking for admin rights.
        /// </summary>
        /// <param name="i_InitialPath"></param>
        public void Initialize(string i_InitialPath)
        {
            this.Initialize(i_InitialPath, string.Empty, false);
        }

        /// <summary>
        /// A null or empty initial path leaves every control setting unchanged, including the file
        /// filter, admin check and must-choose-file flag.
        /// </summary>
        public void Initialize(string i_InitialPath, string i_ShowFiles, bool i_CheckForAdminRightsOnSelectedFolder, bool i_MustChooseFile = false)
        {
            if (!string.IsNullOrEmpty(i_InitialPath))
            {
                FolderPickerControl.BrowseForFilesExtensions = i_ShowFiles;
                FolderPickerControl.InitialPath = i_InitialPath;
                FolderPickerControl.CheckForAdminRightsAfterSelection = i_CheckForAdminRightsOnSelectedFolder;
                FolderPickerControl.MustChooseFile = i_MustChooseFile;
            }

        }


        /// <summary>
        /// Default constructor.
        /// </summary>
        public WindowFolderPicker()
        {
            InitializeComponent();
            m_VM = this.DataContext as WindowFolderPickerViewModel;
            FolderPickerControl.ConfirmSelection += FolderPickerControl_ConfirmSelection;

            this.KeyDown += WindowFolderPicker_KeyDown;
            
        }

        /// <summary>
        /// The window's close command counts as Cancel, so the cancel callback runs before the base
        /// closes the window.
        /// </summary>
        protected override void CloseWindowCommandExecuted()
        {
            handleCancelButton();

            base.CloseWindowCommandExecuted();
        }

        private void WindowFolderPicker_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CancelAndClose();
            }
        }

        /// <summary>
        /// Sets the flag before the callback, so OnClosed will not fire the cancel callback a
        /// second time.
        /// </summary>
        private void handleCancelButton()
        {
            anyButtonClicked = true;
            handleCancelation();
        }
        /// <summary>
        /// Performs the functions exposed as callbacks to call on 'Cancel' button click
        /// </summary>
        private void handleCancelation()
        {
            if (m_VM.ButtonCancelCallback != null)
            {
                m_VM.ButtonCancelCallback(FolderPickerControl.SelectedPath); ;
            }

            FolderPickerControl.Reset();
        }

        /// <summary>
        /// Handles 'Ok' button click.
        /// 
        /// Could be handled by VM\command, but that's a too complicated UI for now, using UI code behing instead.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Set before validation, so a close after a failed check does not fire the cancel
            // callback from OnClosed.
            anyButtonClicked = true;

            // When the admin check fails, an error is shown and the window still resets and closes
            // without calling the OK callback.
            if (FolderPickerControl.CheckForAdminRightsAfterSelection && !hasWriteAccessToFolder(FolderPickerControl.SelectedPath))
            {
                WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_UnauthorizedFolderAccessError();
            }
            else
            {
                // An invalid path returns early and the dialog stays open, but anyButtonClicked is
                // already true, so closing it later skips the cancel callback.
                if (FolderPickerControl.MustChooseFile && !File.Exists(FolderPickerControl.SelectedPath))
                {
                    return;
                }

                if (!Directory.Exists(FolderPickerControl.SelectedPath) && !File.Exists(FolderPickerControl.SelectedPath))
                {
                    return;
                }

                //Perform any extra actions before closing the dialog
                if (m_VM.ButtonOKCallback != null)
                {
                    m_VM.ButtonOKCallback(FolderPickerControl.SelectedPath);
                }
            }

            FolderPickerControl.Reset();

            FadedClose();
        }

        /// <summary>
        /// Verifies that the user has write permissions on the selected folder 
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        private bool hasWriteAccessToFolder(string folderPath)
        {
            // Checks write access by really creating and deleting a one-byte file. CreateNew fails
            // if tempFile.tmp already exists, which then counts as no access. A path that is not
            // an existing directory also returns false.
            bool userHasPermissions = false;
            if (Directory.Exists(folderPath))
            {
                string tempFile = Path.Combine(folderPath, "tempFile.tmp");

                try
                {
                    using (FileStream fs = new FileStream(tempFile, FileMode.CreateNew, FileAccess.Write))
                    {
                        fs.WriteByte(0xff);
                    }

                    if (File.Exists(tempFile))
                    {
                        // Write access counts only if the delete also works; a failing delete goes
                        // to the catch and leaves the probe file in place.
                        File.Delete(tempFile);
                        userHasPermissions = true;
                    }
                }
                catch (Exception)
                {
                    userHasPermissions = false;
                }
            }
            return userHasPermissions;
        }

        /// <summary>
        /// Handles cancel button click.
        /// 
        /// Basically loses any changes, closes the UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {

            CancelAndClose();
        }

        /// <summary>
        /// For ESC button usage too.
        /// </summary>
        private void CancelAndClose()
        {
            handleCancelButton();

            FadedClose();
        }

        /// <summary>
        /// Drags the window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragWindow(object sender, MouseButtonEventArgs e)
        {
            // Restores a maximized window before dragging so it moves at normal size.
            this.WindowState = WindowState.Normal; 
            WindowExtensions.DragMove(this, e);
        }

        /// <summary>
        /// Confirms the selection as if 'Ok' was clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FolderPickerControl_ConfirmSelection(object sender, EventArgs e)
        {
            // Passes null event args; btn_OK_Click never reads them.
            this.btn_OK_Click(sender, null); 
        }

        /// <summary>
        /// Part of the cleanup process - needed for static properties to go out of memory.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {

            // Covers closes that went through neither button, so the cancel callback still
            // receives the current path.
            if(!anyButtonClicked)
            {
                this.handleCancelation(); 
            }

            // Reset so a reused instance starts clean.
            anyButtonClicked = false;

            if (m_VM != null)
            {
                // Clearing the callbacks releases their targets and prevents a stale callback on
                // the next use.
                m_VM.ButtonCancelCallback = null;
                m_VM.ButtonOKCallback = null;

            }


            base.OnClosed(e);
        }
    }
}

/*
 * Presents one bookmark folder. Its title follows the model's ActualTitle through PropertyChanged,
 * and Children holds the view models of its direct items. Its commands pass work either to the
 * session's places manager (delete, create a child, rename) or to the browser view model's shared
 * commands. Editing and deletion are allowed only for folders that are not predefined, and Dispose
 * unhooks the model handler.
 */
using IxneVia.Client.BL;
using IxneVia.Client.BL.BrowserPlaces;
using IxneVia.Client.Core.Browser;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Data;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;


namespace IxneVia.Client.Core.ViewModels.Browser
{
    public class BrowserBookmarkFolderViewModel : BrowserBookmarkItemViewModel
    {
        private ICommand m_OpenAllInTabsCommand;
        private ICommand m_DeleteCommand;
        private ICommand m_ShowEditFolderModalViewCommand;
        private ICommand m_ShowAddNewFolderModalViewCommand;
        private ICommand m_NewChildBasicNewFolderCommand;

        /// <summary>
        /// The folder model, read for IsPredefined and ActualTitle and passed to
        /// RemoveBookmarkFolder.
        /// </summary>
        private BrowserBookmarkFolder m_Model;

        /// <summary>
        /// Starts as a copy of the items given to the constructor; tree nodes listen to its
        /// changes.
        /// </summary>
        public ObservableCollection<BrowserBookmarkItemViewModel> Children { get; private set; }

        public bool IsPredefined
        {
            get
            {
                return m_Model.IsPredefined;
            }
        }

        public bool IsEditable
        {
            get
            {
                return !this.IsPredefined;
            }
        }

        public ICommand OpenAllInTabsCommand
        {
            get
            {
                if (m_OpenAllInTabsCommand == null)
                {
                    m_OpenAllInTabsCommand = new RelayCommand(OpenAllInTabsCommandExecuted);
                }
                return m_OpenAllInTabsCommand;
            }
        }

        /// <summary>
        /// Opens only the bookmarks directly in this folder, each through the browser manager;
        /// subfolders and their contents are skipped.
        /// </summary>
        private void OpenAllInTabsCommandExecuted(object i_Param)
        {
            foreach (BrowserBookmarkItemViewModel childViewModel in this.Children)
            {
                BrowserBookmarkViewModel bookmarkViewModel = childViewModel as BrowserBookmarkViewModel;
                if (bookmarkViewModel != null)
                {
                    WindowsManager.Instance.BrowserManagerObj.OpenUrl_OMT(bookmarkViewModel.FullUrl, null,
                                                                            false, false, "", false, null);
                }
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                if (m_DeleteCommand == null)
                {
                    m_DeleteCommand = new RelayCommand(DeleteExecuted, DeleteCanExecute);
                }

                return m_DeleteCommand;
            }
        }

        /// <summary>
        /// Predefined folders cannot be deleted.
        /// </summary>
        private bool DeleteCanExecute(object obj)
        {
            return this.IsEditable;
        }

        /// <summary>
        /// Removal goes through the manager only; this view model is not changed here.
        /// </summary>
        private void DeleteExecuted(object i_Param)
        {
            LoginSession.Instance.BrowserPlacesManager.RemoveBookmarkFolder(m_Model);
        }


        public ICommand ShowEditFolderModalViewCommand
        {
            get
            {
                if (m_ShowEditFolderModalViewCommand == null)
                {
                    m_ShowEditFolderModalViewCommand = new RelayCommand(ShowEditFolderModalViewExecuted, ShowEditFolderModalViewCanExecute);
                }
                return m_ShowEditFolderModalViewCommand;
            }
        }

        private bool ShowEditFolderModalViewCanExecute()
        {
            return this.IsEditable;
        }

        /// <summary>
        /// Passes this folder as the parameter, so the browser view model's shared command knows
        /// which folder is meant.
        /// </summary>
        private void ShowEditFolderModalViewExecuted()
        {
            ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.BrowserVM.ShowEditFolderModalViewCommand.Execute(this);
        }

        public ICommand ShowAddNewFolderModalViewCommand
        {
            get
            {
                if (m_ShowAddNewFolderModalViewCommand == null)
                {
                    m_ShowAddNewFolderModalViewCommand = new RelayCommand(ShowAddNewFolderModalViewExecuted);
                }
                return m_ShowAddNewFolderModalViewCommand;
            }
        }

        /// <summary>
        /// Passes this folder as the parameter, so the shared command knows which folder to add
        /// under.
        /// </summary>
        private void ShowAddNewFolderModalViewExecuted()
        {
            ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.BrowserVM.ShowAddNewFolderModalViewCommand.Execute(this);
        }

        public ICommand NewChildBasicNewFolderCommand
        {
            get
            {
                if (m_NewChildBasicNewFolderCommand == null)
                {
                    m_NewChildBasicNewFolderCommand = new RelayCommand(NewChildBasicNewFolderExecuted);
                }
                return m_NewChildBasicNewFolderCommand;
            }
        }

        /// <summary>
        /// Creates a child called "New folder" under this folder; unlike the tree's MakeNewFolder,
        /// it does not select the result.
        /// </summary>
        private void NewChildBasicNewFolderExecuted()
        {
            LoginSession.Instance.BrowserPlacesManager.CreateBookmarkFolder("New folder", this.ModelId);
        }

        /// <summary>
        /// The base constructor takes the model's id. The title is read once here and then kept
        /// current by the PropertyChanged handler.
        /// </summary>
        public BrowserBookmarkFolderViewModel(BrowserBookmarkFolder i_Model, System.Collections.Generic.IEnumerable<BrowserBookmarkItemViewModel> i_ChildrenViewModels)
            : base(i_Model)
        {
            m_Model = i_Model;
            this.Children = new ObservableCollection<BrowserBookmarkItemViewModel>(i_ChildrenViewModels);

            refreshTitleByModel();

            registerModelChangedEvents();
        }

        private static readonly Type s_ThisType = typeof(BrowserBookmarkFolderViewModel);

        private void registerModelChangedEvents()
        {
            m_Model.PropertyChanged += m_Model_PropertyChanged;
        }

        private void unregisterModelChangedEvents()
        {
            m_Model.PropertyChanged -= m_Model_PropertyChanged;
        }

        /// <summary>
        /// Only ActualTitle is watched; other property changes are ignored.
        /// </summary>
        private void m_Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualTitle")
            {
                refreshTitleByModel();
            }
        }

        private void refreshTitleByModel()
        {
            this.Title = m_Model.ActualTitle;
        }

        /// <summary>
        /// Sends the rename to the manager only; Title changes here once the model reports a new
        /// ActualTitle.
        /// </summary>
        internal void Rename(string i_NewTitle)
        {
            LoginSession.Instance.BrowserPlacesManager.RenameFolder(this.ModelId, i_NewTitle);
        }

        /// <summary>
        /// Only detaches the model handler; the children are not disposed here.
        /// </summary>
        public override void Dispose()
        {
            unregisterModelChangedEvents();
        }
    }
}

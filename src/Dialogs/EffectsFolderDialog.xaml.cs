/*
 * Lets the user edit the list of folders that are searched for effect files. The list is bound to
 * the window, and the default user LUT folder always comes first, without a delete button.
 * HandleShowModal reloads the list from EffectFoldersValueStore, runs the window modally and
 * reports whether the user added or removed entries. Loading and adding both reject a folder that
 * does not exist, that already sits under a listed folder, that contains a listed folder, or that
 * would exceed EffectFoldersValueStore.MaxFolderCount. OK writes the listed paths that are not
 * under the default folder back to the store, and Cancel leaves the store as it was.
 */
using Ash_Lang2.Interop;
using Common;
using Peru;
using Photooptimizer.classes;
using Photooptimizer.Controls;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Photooptimizer.Dialogs
{
    /// <summary>
    /// Interaction logic for EffectsFolderDialog.xaml
    /// </summary>
    public partial class EffectsFolderDialog : PoBaseWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Set to true only by a successful add or delete, and cleared by HandleShowModal and
        /// Cancel; it is the value HandleShowModal returns.
        /// </summary>
        private bool m_bHasChanges;

        /// <summary>
        /// Backing collection for the list box; its item count also drives ListboxHeight.
        /// </summary>
        private ObservableCollection<EffectsFolderItem> FolderItems = new ObservableCollection<EffectsFolderItem>();

        private int m_nListBoxHeight = 10;


        public EffectsFolderDialog()
        {
            InitializeComponent();
            Init();

            m_nListBoxHeight = 10;

            Owner = MainWindow.Instance;

            // The list box observes this collection, so Add and RemoveAt update the view without
            // further calls.
            effectFolderItemsListBox.ItemsSource = FolderItems;

            // The window is its own binding source so the XAML can bind to ListboxHeight, which
            // raises PropertyChanged.
            this.DataContext = this;
        }

        public bool HandleShowModal()
        {
            // The change flag is cleared after LoadValues so that rebuilding the list does not
            // count as a user change.
            LoadValues();
            m_bHasChanges = false;
            ShowDialog();
            return m_bHasChanges;
        }

        private void OnOkButtonClick(Object sender, EventArgs e)
        {
            StoreValues();
            Close();
        }

        private void OnCancelButtonClick(Object sender, EventArgs e)
        {
            m_bHasChanges = false;
            Close();
        }

        /// <summary>
        /// Used while loading: silently drops a folder that fails the same existence, overlap and
        /// count checks that OnAddFolderClick reports to the user.
        /// </summary>
        private void handleAddValue(string sFolderPath, bool bShowDeleteButton)
        {
            if (Peru.System.FolderExists(Pathes.NativePathToUri(sFolderPath)) == false)
            {
                return;
            }

            if (IsFolderAlreadyWatched(sFolderPath))
            {
                return;
            }

            if (IsASubFolderAlreadyWatched(sFolderPath))
            {
                return;
            }

            if (FolderItems.Count >= EffectFoldersValueStore.MaxFolderCount)
            {
                return;
            }
            EffectsFolderItem newItem = new EffectsFolderItem();
            newItem.Data.Path = sFolderPath;
            newItem.Data.DeleteButtonVisibility = bShowDeleteButton ? Visibility.Visible : Visibility.Hidden;
            FolderItems.Add(newItem);
            UpdateListboxHeight();
        }

        private void LoadValues()
        {
            FolderItems.Clear();
            // The default folder is added first, so any stored folder lying inside it is rejected
            // by IsFolderAlreadyWatched and is not shown.
            handleAddValue(Globals.GetDefaultLutFolder(MainCommands.filter_user), false);

            string[] folders = EffectFoldersValueStore.getFolders();
            foreach (string sFolder in folders)
            {
                handleAddValue(sFolder, true);
            }
        }

        /// <summary>
        /// Clears the store and rewrites the whole list, so removed entries disappear. A path
        /// starting with the default LUT folder, including the default itself, is skipped because
        /// LoadValues adds it again on every open.
        /// </summary>
        private void StoreValues()
        {
            EffectFoldersValueStore.clear();

            string sDefaultPath = Globals.GetDefaultLutFolder(MainCommands.filter_user);
            var paths = new System.Collections.Generic.List<string>();
            for (int i = 0; i < FolderItems.Count; i++)
            {
                if (FolderItems[i].Data.Path.StartsWith(sDefaultPath) == false)
                {
                    paths.Add(FolderItems[i].Data.Path);
                }
            }

            EffectFoldersValueStore.save(paths.ToArray());
        }

        private void HelpButton_Click(Object sender, MouseButtonEventArgs e)
        {
            MainWindow.Instance.ShowHelp(Globals.HelpIDFiltersAddFolder);
        }

        /// <summary>
        /// Plain string prefix test: true when the candidate equals or starts with a listed path;
        /// with "D:\Fx" listed, both "D:\Fx" and "D:\Fx\Warm" return true.
        /// </summary>
        private bool IsFolderAlreadyWatched(string sFolder)
        {
            for (int i = 0; i < FolderItems.Count; i++)
            {
                if (sFolder.StartsWith(FolderItems[i].Data.Path))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reverse prefix test: true when a listed path starts with the candidate; with
        /// "D:\Fx\Warm" listed, choosing "D:\Fx" returns true.
        /// </summary>
        private bool IsASubFolderAlreadyWatched(string sFolder)
        {
            for (int i = 0; i < FolderItems.Count; i++)
            {
                if (FolderItems[i].Data.Path.StartsWith(sFolder))
                {
                    return true;
                }
            }

            return false;
        }

        private void OnAddFolderClick(Object sender, MouseButtonEventArgs e)
        {
            // The count is checked before the browser opens so the user is not asked to pick a
            // folder that cannot be added.
            if (FolderItems.Count >= EffectFoldersValueStore.MaxFolderCount)
            {
                string sErrorMessage = Lang._("Photooptimizer.EffectFolder.MaxCountFolderWatchedreached", "Maximum count of watched folders reached.");

                new POMessagebox(Lang._("Photooptimizer.MoveDatabase.Error.Title", "Error"), sErrorMessage, POMessagebox.MessageImage.Error, POMessagebox.MessageButton.OK, "").HandleShowModal();
                return;
            }

            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            string sDefaultPath = Globals.GetDefaultLutFolder(MainCommands.filter_user);
            // The browser starts in the last folder accepted here, falling back to the default LUT
            // folder when nothing was stored.
            Peru.Uri pathUri = Pathes.NativePathToUri(MainWindow.Instance.LoadString(Globals.REG_LASTFOLDER_LUTFOLDER, sDefaultPath));
            if (pathUri != null)
            {
                dialog.SelectedPath = Pathes.UriToNativePath(pathUri);
            }
            dialog.Description = Lang._("Photooptimizer.BrowseEffectFolder.Description", "Please select the source folder with the effect files to be included...");

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string sFolder = dialog.SelectedPath;

                // correct invalid values
                sFolder = Globals.CorrectFolderName(sFolder);


                // A selected folder that does not exist after correction is ignored without a
                // message.
                if (Peru.System.FolderExists(Pathes.NativePathToUri(sFolder)))
                {
                    if (IsFolderAlreadyWatched(sFolder))
                    {
                        string sErrorMessage = Lang._("Photooptimizer.EffectFolder.AlreadyInList", "The selected folder is already in the list.");

                        new POMessagebox(Lang._("Photooptimizer.MoveDatabase.Error.Title", "Error"), sErrorMessage, POMessagebox.MessageImage.Error, POMessagebox.MessageButton.OK, "").HandleShowModal();
                        return;
                    }
                    else if (IsASubFolderAlreadyWatched(sFolder))
                    {
                        string sErrorMessage = Lang._("Photooptimizer.EffectFolder.SubfolderAlreadyInList", "A Subfolder of the selected folder is already in the list.");

                        new POMessagebox(Lang._("Photooptimizer.MoveDatabase.Error.Title", "Error"), sErrorMessage, POMessagebox.MessageImage.Error, POMessagebox.MessageButton.OK, "").HandleShowModal();
                        return;
                    }
                    else
                    {
                        // The last-used folder is remembered only for folders that pass both
                        // overlap checks.
                        MainWindow.Instance.StoreString(Globals.REG_LASTFOLDER_LUTFOLDER, sFolder);

                        EffectsFolderItem newItem = new EffectsFolderItem();
                        newItem.Data.Path = sFolder;
                        newItem.Data.DeleteButtonVisibility = Visibility.Visible;
                        if (FolderItems.Count >= EffectFoldersValueStore.MaxFolderCount)
                        {
                            return;
                        }
                        m_bHasChanges = true;
                        FolderItems.Add(newItem);
                        UpdateListboxHeight();
                    }
                }
            }
        }

        public void UpdateListboxHeight()
        {
            // Clamps the height to 40..200 at 38 per item: 0 items give 40, 3 give 114, and 6
            // would give 228, which is capped at 200.
            ListboxHeight = Math.Max(40, Math.Min(FolderItems.Count * 38, 200));
        }

        public int ListboxHeight
        {
            get
            {
                return m_nListBoxHeight;
            }
            set
            {
                m_nListBoxHeight = value;
                OnPropertyChanged("ListboxHeight");
            }
        }

        /// <summary>
        /// Removes the first item whose path compares equal to the command parameter's path and
        /// marks the dialog as changed; nothing happens when no item matches.
        /// </summary>
        private void OnItemDeleteClicked_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            string sPath = (e.Parameter as EffectsFolderItem.EffectsFolderItemData).Path;

            for (int i = 0; i < FolderItems.Count; i++)
            {
                if (FolderItems[i].Data.Path.CompareTo(sPath) == 0)
                {
                    m_bHasChanges = true;
                    FolderItems.RemoveAt(i);
                    UpdateListboxHeight();
                    return;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}

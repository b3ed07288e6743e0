/*
 * Builds and keeps current a list of folder controls, one per folder that holds .cube effect
 * files, under root folders chosen by the filter mode. Each root gets two FileSystemWatchers, so
 * that creating, renaming or deleting files and folders updates the list while it is shown. The
 * selected effect URI goes to a live handler as it changes, and to MainWindow on apply or cancel.
 * InitParams must run first, because it calls InitializeComponent and binds m_aItems to
 * ParentFolderListBox. HandleShow or Reload then fills the list and starts the watchers.
 * m_aRootFolders and m_aActualFolderDepths are parallel lists that the scanning, watching and
 * depth checks all share.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Peru;
using Photooptimizer.Interop.classes;
using Photooptimizer.classes;
using Common.Logging.Interfaces;
using System.IO;
using System.Linq;
using Uri = Peru.Uri;

namespace Photooptimizer.ToolMenuPanels
{
    public partial class ImageEffectsMainFolderPanel : UserControl, IMenuItemMainSubPanel, IImageEffectsParentPanel, IFolderLimitsProvider, ILiveImageEffectsActionHandler
    {
        /// <summary>
        /// Receives one Info line for each watcher event that passes its extension filter, and any
        /// exception raised by the folder scan.
        /// </summary>
        private ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Set by HandleShow and used only by RefreshLayout to pass layout refreshes upward; it
        /// stays null until the first HandleShow.
        /// </summary>
        private IImageEffectsParentPanel m_ParentPanel = null;

        /// <summary>
        /// Set from nUserValue != 0 in InitParams and passed to MainWindow unchanged on both apply
        /// and cancel.
        /// </summary>
        private Boolean m_bMultiplePicturesSelected;
        /// <summary>
        /// Chooses the default LUT folder, and only filter_user also adds the stored user folders;
        /// it defaults to filter_pelmerel until InitParams runs.
        /// </summary>
        private MainCommands m_FilterMode;
        /// <summary>
        /// Because every use is null-conditional, selection changes reach no one before HandleShow
        /// or after endInit.
        /// </summary>
        private ILiveImageEffectsActionHandler m_LiveImageEffectsActionHandler = null;
        /// <summary>
        /// Kept so HandleShow can skip a rebuild when the same picture is shown again; it is handed
        /// to a folder control whenever that control's items panel is opened.
        /// </summary>
        private Uri m_ActualPictureUri = null;
                       
        /// <summary>
        /// Bound as ParentFolderListBox.ItemsSource, so adding or removing entries adds or removes
        /// rows in the list box; watcher callbacks change it only through Dispatcher.Invoke.
        /// </summary>
        ObservableCollection<ImageEffectsSubFolderCtrl> m_aItems = new ObservableCollection<ImageEffectsSubFolderCtrl>();

        public ImageEffectsMainFolderPanel()
        {
            m_ParentPanel = null;
            m_bMultiplePicturesSelected = false;
            m_FilterMode = MainCommands.filter_pelmerel;
            m_ActualPictureUri = null;
        }

        /// <summary>
        /// Rebuilds the whole list and then tries to restore the selection by finding the folder
        /// that still contains the effect that was selected. Watchers are off during the rebuild so
        /// that no event lands on a half-filled list.
        /// </summary>
        public void Reload()
        {
            String previousEffectsUri = GetSelectedEffectsUri();

            DisableWatchers();
            m_aItems.Clear();
            InitFolderDataBase();
            startFolderCollectors();

            // Each folder either opens its items panel on the remembered effect or closes its
            // panel. If several folders match, the last one ends up selected.
            for (Int32 i = 0; i < m_aItems.Count; i++)
            {
                if (m_aItems[i].ContainsItem(previousEffectsUri))
                {
                    m_aItems[i].SetImageUri(m_ActualPictureUri);
                    m_aItems[i].ShowItemsPanel(true, previousEffectsUri);

                    // Invoke is synchronous, so the lambda reads i before the loop moves on.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ParentFolderListBox.SelectedIndex = i;
                    }));
                }
                else
                {
                    m_aItems[i].ShowItemsPanel(false, "");
                }
            }

            EnableWatchers();
            UpdateLayout();

            // The handler is told only when the selection is gone or has changed, for example when
            // the effect's file was deleted. An empty selection always triggers a call, so "" is
            // sent even if the previous selection was also "".
            var actualSelectedUri = GetSelectedEffectsUri();
            if (actualSelectedUri.Length == 0 || actualSelectedUri.CompareTo(previousEffectsUri) != 0)
            {
                m_LiveImageEffectsActionHandler?.UpdateImageEffectsAction(actualSelectedUri, true);
            }
        }

        /// <summary>
        /// All setup happens in InitParams, so this always reports 0.
        /// </summary>
        public Int32 initPanel()
        {
            return 0;
        }

        /// <summary>
        /// Drops the live handler so that later selection changes are no longer forwarded until
        /// HandleShow supplies a new one.
        /// </summary>
        public void endInit()
        {
            m_LiveImageEffectsActionHandler = null;
        }

        /// <summary>
        /// Ends the action with an empty effect URI and true as the fourth argument, where apply
        /// passes the chosen URI and false. bUpdateImages is forwarded as given.
        /// </summary>
        public void cancelAction(Boolean bDefault, Boolean bUpdateImages)
        {
            MainWindow.Instance.onEndImageEffectsAction(m_FilterMode, m_bMultiplePicturesSelected, "", true, bUpdateImages);
        }

        /// <summary>
        /// Each root folder has one watcher in each list: file events come from m_aFilesWatchers
        /// and folder events from m_aFoldersWatchers. The lock keeps Enable and Disable from
        /// interleaving on these lists.
        /// </summary>
        private List<FileSystemWatcher> m_aFilesWatchers = new List<FileSystemWatcher>();
        private List<FileSystemWatcher> m_aFoldersWatchers = new List<FileSystemWatcher>();
        private Object m_FilesFoldersWatcherLock = new Object();

        /// <summary>
        /// Index i of m_aActualFolderDepths is the separator segment count of root i, for example
        /// C:\Luts\User gives 3. CheckFolderDepth measures nesting from that count.
        /// </summary>
        private List<String> m_aRootFolders = new List<String>();
        private List<Int32> m_aActualFolderDepths = new List<Int32>();

        /// <summary>
        /// Stops and disposes all watchers so that no event reaches this control after it is
        /// removed.
        /// </summary>
        public void OnBeforeDelete()   
        {
            DisableWatchers();
        }

        /// <summary>
        /// A plain string prefix test, so C:\LutsOld counts as inside an existing root C:\Luts, and
        /// the comparison is case-sensitive.
        /// </summary>
        private Boolean IsFolderAlreadyWatched(String sFolder)
        {
            for (Int32 i = 0; i < m_aRootFolders.Count; i++)
            {
                if (sFolder.StartsWith(m_aRootFolders[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The reverse test: an existing root lies under sFolder. In that case the broader folder
        /// is skipped and the existing root is kept.
        /// </summary>
        private Boolean IsASubFolderAlreadyWatched(String sFolder)
        {
            for (Int32 i = 0; i < m_aRootFolders.Count; i++)
            {
                if (m_aRootFolders[i].StartsWith(sFolder))
                    return true;
            }
            return false;
        }        
        
        /// <summary>
        /// Admits a root only if it exists, is not nested with an existing root in either
        /// direction, and stays within MaxFolderCount. Because the default folder is added first,
        /// it wins any nesting conflict with a user folder.
        /// </summary>
        private void handleAddFolder(String sFolderPath)
        {
            if (!Peru.System.FolderExists(Pathes.NativePathToUri(sFolderPath)))
                return;

            if (IsFolderAlreadyWatched(sFolderPath))
                return;

            if (IsASubFolderAlreadyWatched(sFolderPath))
                return;

            if (m_aRootFolders.Count >= EffectFoldersValueStore.MaxFolderCount)
                return;

            m_aRootFolders.Add(sFolderPath);
            // A trailing separator adds an empty segment, so C:\Luts\ counts 3 while C:\Luts
            // counts 2.
            var aPathSegments = sFolderPath.Split(Path.DirectorySeparatorChar);
            m_aActualFolderDepths.Add(aPathSegments.Length);
        }

        /// <summary>
        /// Only computes the roots. m_aItems stays empty, so the later HandleShow call sees Count
        /// == 0 and fills the list even when the picture has not changed.
        /// </summary>
        public Boolean InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo, Int32 nUserValue)
        {
            m_FilterMode = command;
            m_bMultiplePicturesSelected = (nUserValue != 0);

            InitializeComponent();        
                        
            ParentFolderListBox.ItemsSource = m_aItems;
            ParentFolderListBox.DataContext = this;

            // The height limit is 60 percent of the shortest monitor's VirtualBounds height, never
            // above 800. For example, monitors 1080 and 1440 high give 648 and 864, so the limit
            // is 648.
            var nScreenHeight = 800;
            for (Int32 i = 0; i < SystemInformation.GetMonitorCount(); ++i)
            {
                var tmpScreenHeight = (Int32)(0.6 * SystemInformation.GetMonitorInformationByIndex(i).VirtualBounds.Height);
                if (tmpScreenHeight < nScreenHeight)
                    nScreenHeight = tmpScreenHeight;
            }
            ParentFolderListBox.MaxHeight = nScreenHeight;
                        
            DisableWatchers();
            InitFolderDataBase();

            UpdateLayout();

            return true;
        }

        /// <summary>
        /// Clears and refills both parallel lists together so that their indexes stay aligned.
        /// </summary>
        public void InitFolderDataBase()
        {
            m_aRootFolders.Clear();
            m_aActualFolderDepths.Clear();

            String sDefaultLutFolder = Globals.GetDefaultLutFolder(m_FilterMode);
            // For filter_user the default folder is created first, so that the existence check in
            // handleAddFolder passes on a first run.
            if (m_FilterMode == MainCommands.filter_user)
                Peru.System.CreateFolder(Pathes.NativePathToUri(sDefaultLutFolder), false);

            handleAddFolder(sDefaultLutFolder);

            if (m_FilterMode == MainCommands.filter_user)
            {
                var aFolders = EffectFoldersValueStore.getFolders();
                foreach (var folderpath in aFolders)
                {
                    handleAddFolder(folderpath);
                }
            }
        }

        /// <summary>
        /// Runs each time the panel is shown. It rebuilds the list only if the picture changed,
        /// bForceUpdate is set or the list is empty; otherwise it only makes sure the watchers are
        /// running.
        /// </summary>
        public void HandleShow(ILiveImageEffectsActionHandler liveImageEffectsActionHandler, Uri pictureURI, Boolean bForceUpdate, IImageEffectsParentPanel parentPanel)
        {
            m_ParentPanel = parentPanel;
            m_LiveImageEffectsActionHandler = liveImageEffectsActionHandler;
            // On the first show m_ActualPictureUri is null, so bPictureSame is false and a full
            // rebuild follows.
            Boolean bPictureSame = (m_ActualPictureUri != null && m_ActualPictureUri.Equals(pictureURI));

            m_ActualPictureUri = pictureURI;

            var nScreenHeight = 800;
            for (Int32 i = 0; i < SystemInformation.GetMonitorCount(); ++i)
            {
                var tmpScreenHeight = (Int32)(0.6 * SystemInformation.GetMonitorInformationByIndex(i).VirtualBounds.Height);
                if (tmpScreenHeight < nScreenHeight)
                    nScreenHeight = tmpScreenHeight;
            }
            ParentFolderListBox.MaxHeight = nScreenHeight;

            EnsureItemsLoaded(!bPictureSame || bForceUpdate);
        }

        /// <summary>
        /// Ends the action with whatever effect is selected, which may be "" when no folder or
        /// effect is selected.
        /// </summary>
        private void OnApplyButtonClick(object sender, EventArgs e)
        {
            MainWindow.Instance.onEndImageEffectsAction(m_FilterMode, m_bMultiplePicturesSelected, GetSelectedEffectsUri(), false, true);
        }

        /// <summary>
        /// EnableWatchers runs in both branches. When no rebuild happens and watchers already
        /// exist, it returns at once, so calling this repeatedly creates no duplicate watchers.
        /// </summary>
        private void EnsureItemsLoaded(Boolean bForceUpdate)
        {
            if (bForceUpdate || m_aItems.Count == 0)
            {
                DisableWatchers();
                m_aItems.Clear();
                InitFolderDataBase();
                startFolderCollectors();
            }
            EnableWatchers();            
        }

        /// <summary>
        /// Unsubscribes, stops and disposes every watcher, then empties both lists so that
        /// EnableWatchers will build new ones. With empty lists it does nothing.
        /// </summary>
        public void DisableWatchers()
        {
            lock (m_FilesFoldersWatcherLock)
            {
                for (Int32 i = 0; i < m_aFilesWatchers.Count; i++)
                {
                    m_aFilesWatchers[i].Renamed -= onFileRenamed;
                    m_aFilesWatchers[i].Deleted -= onFileDeleted;
                    m_aFilesWatchers[i].Created -= onFileCreated;
                    m_aFilesWatchers[i].EnableRaisingEvents = false;

                    m_aFilesWatchers[i].Dispose();
                }
                m_aFilesWatchers.Clear();

                for (Int32 i = 0; i < m_aFoldersWatchers.Count; i++)
                {
                    m_aFoldersWatchers[i].Renamed -= onFolderRenamed;
                    m_aFoldersWatchers[i].Deleted -= onFolderDeleted;
                    m_aFoldersWatchers[i].Created -= onFolderCreated;
                    m_aFoldersWatchers[i].EnableRaisingEvents = false;

                    m_aFoldersWatchers[i].Dispose();
                }
                m_aFoldersWatchers.Clear();
            }
        }

        /// <summary>
        /// Returns if any watcher exists, so a changed root list only takes effect after
        /// DisableWatchers. Each root gets a FileName-filtered watcher and a DirectoryName-filtered
        /// one, which lets file and folder events go to separate handlers.
        /// </summary>
        public void EnableWatchers()
        {
            lock (m_FilesFoldersWatcherLock)
            {
                if (m_aFilesWatchers.Count > 0 || m_aFoldersWatchers.Count > 0)
                    return;

                for (Int32 i = 0; i < m_aRootFolders.Count; i++)
                {
                    FileSystemWatcher fsFileWatcher = new FileSystemWatcher(m_aRootFolders[i], "*");
                    fsFileWatcher.IncludeSubdirectories = true;
                    fsFileWatcher.EnableRaisingEvents = true;
                    fsFileWatcher.NotifyFilter = NotifyFilters.FileName;
                    fsFileWatcher.Renamed += onFileRenamed;
                    fsFileWatcher.Deleted += onFileDeleted;
                    fsFileWatcher.Created += onFileCreated;

                    m_aFilesWatchers.Add(fsFileWatcher);
                }

                for (Int32 i = 0; i < m_aRootFolders.Count; i++)
                {
                    FileSystemWatcher fsFolderWatcher = new FileSystemWatcher(m_aRootFolders[i], "*");
                    fsFolderWatcher.IncludeSubdirectories = true;
                    fsFolderWatcher.EnableRaisingEvents = true;
                    fsFolderWatcher.NotifyFilter = NotifyFilters.DirectoryName;
                    fsFolderWatcher.Renamed += onFolderRenamed;
                    fsFolderWatcher.Deleted += onFolderDeleted;
                    fsFolderWatcher.Created += onFolderCreated;

                    m_aFoldersWatchers.Add(fsFolderWatcher);                    
                }
            }
        }

        /// <summary>
        /// A fixed value exposed through the folder limits interface.
        /// </summary>
        public int EffectsPerFolder
        {
            get
            {
                return 200;
            }
        }

        /// <summary>
        /// The add paths test m_aItems.Count &lt;= FoldersInRoot, so a count of 50 still passes and
        /// the list can reach 51 controls. Controls for top-level files in a root are added without
        /// this test.
        /// </summary>
        public int FoldersInRoot
        {
            get
            {
                return 50;
            }
        }

        /// <summary>
        /// Uses the folder that holds the file, normalised with CorrectFolderName, so that a file
        /// is judged by its directory's depth.
        /// </summary>
        public Boolean CheckFileFolderDepth(String sFullpath)
        {
            var fInfo = new FileInfo(sFullpath);
            var sDir = fInfo.Directory.FullName;
            sDir = Globals.CorrectFolderName(sDir);

            return CheckFolderDepth(sDir);
        }

        /// <summary>
        /// Takes the depth of the last root that prefixes the path and allows fewer than 6 extra
        /// segments. Example: root C:\Luts has depth 2; C:\Luts\a\b\c\d\e splits into 7 segments, 7
        /// - 2 = 5, so the path passes, and one more level fails. If no root matches, the root
        /// depth is 0 and the full segment count is used.
        /// </summary>
        public Boolean CheckFolderDepth(String sFullpath)
        {
            var aPathSegments = sFullpath.Split(Path.DirectorySeparatorChar);
            Int32 nRootDepth = 0;
            for (Int32 i = 0; i < m_aRootFolders.Count; ++i)
            {
                if (sFullpath.StartsWith(m_aRootFolders[i]))
                {
                    nRootDepth = m_aActualFolderDepths[i];
                }
            }

            return ((aPathSegments.Length - nRootDepth) < 6);
        }

        //------FILE events
        private void onFileRenamed(object sender, RenamedEventArgs e)
        {
            // Forward slashes are turned into backslashes so that prefix and extension tests see
            // one separator style.
            var sPath = e.FullPath;
            var sOldPath = e.OldFullPath;

            sPath = sPath.Replace("/", @"\");
            sOldPath = sOldPath.Replace("/", @"\");

            // A rename concerns effects only if either name ends in .cube, compared
            // case-insensitively. Then there are three cases: .cube to other removes the file,
            // other to .cube adds it, and .cube to .cube renames it in place.
            if (!sOldPath.ToLower().EndsWith(".cube") && !sPath.ToLower().EndsWith(".cube")) return;
            log.Info("Effect folders watcher: File renamed: " + sOldPath + " to " + sPath);

            // Only the new path's depth is checked, so a file moved from an allowed depth to a
            // deeper one is neither removed nor renamed.
            if (!CheckFileFolderDepth(sPath)) return;

            if (!sPath.ToLower().EndsWith(".cube"))
            {
                doRemoveFile(sOldPath);
                return;
            }

            if (!sOldPath.ToLower().EndsWith(".cube"))
            {
                doAddFile(sPath);
                return;
            }

            // The first folder control that claims the old path handles the rename, and the others
            // are not asked.
            for (Int32 i = 0; i < m_aItems.Count; i++)
            {
                if (m_aItems[i].HandleRenameFile(sOldPath, sPath))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Only .cube deletions within the depth limit reach the list, and doRemoveFile also drops
        /// the folder's control if it becomes empty.
        /// </summary>
        private void onFileDeleted(object sender, FileSystemEventArgs e)
        {
            var sPath = e.FullPath;
            sPath = sPath.Replace("/", @"\");

            if (sPath.ToLower().EndsWith(".cube"))
            {
                log.Info("Effect folders watcher: File deleted: " + sPath);

                if (!CheckFileFolderDepth(sPath)) return;

                doRemoveFile(sPath);
            }
        }

        /// <summary>
        /// A new .cube file goes to an existing folder control if one claims it; otherwise
        /// doAddFile makes a new control for it.
        /// </summary>
        private void onFileCreated(object sender, FileSystemEventArgs e)
        {
            var sPath = e.FullPath;
            sPath = sPath.Replace("/", @"\");
            if (sPath.ToLower().EndsWith(".cube"))
            {
                log.Info("Effect folders watcher: File created: " + sPath);

                if (!CheckFileFolderDepth(sPath)) return;

                doAddFile(sPath);
            }
        }

        /// <summary>
        /// Offers the file to each control in turn. If none takes it, a new control is built on the
        /// UI thread for the file's own directory, holding just that file and the same true, true
        /// flags used for subfolders in startFolderCollectors.
        /// </summary>
        private void doAddFile(String sFile)
        {
            for (Int32 i = 0; i < m_aItems.Count; i++)
            {
                if (m_aItems[i].HandleAddFile(sFile))
                {
                    return;
                }
            }

            if (m_aItems.Count <= FoldersInRoot)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    String sDir = (new FileInfo(sFile)).Directory.FullName;
                    List<String> aFiles = new List<string>();
                    aFiles.Add(sFile);

                    var subFolderCtrl = new ImageEffectsSubFolderCtrl(sDir, true, true, aFiles, this, this, this);
                    m_aItems.Add(subFolderCtrl);
                }));
            }
        }

        /// <summary>
        /// After the owning control removes the file, an empty control is removed from the list
        /// too. That happens only if a control's folder is exactly the file's directory, so a file
        /// in a nested subfolder leaves its emptied first-level control in place.
        /// </summary>
        private void doRemoveFile(String sFile)
        {
            String sDir = "";
            for (Int32 i = 0; i < m_aItems.Count; i++)
            {
                if (m_aItems[i].HandleDeleteFile(sFile))
                {
                    if (m_aItems[i].GetItemsCount() == 0)//root folder is empty now
                    {
                        sDir = (new FileInfo(sFile)).Directory.FullName;
                    }
                    break;
                }
            }
            if (sDir.Length > 0)
            {
                sDir = Globals.CorrectFolderName(sDir);
                for (Int32 i = 0; i < m_aItems.Count; i++)
                {
                    if (m_aItems[i].IsExactFolder(sDir))//root folder is not used any more
                    {
                        var itemToRemove = m_aItems[i];
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            m_aItems.Remove(itemToRemove);
                        }));
                        break;
                    }
                }
            }
        }

        //------FOLDER events
        private void onFolderRenamed(object sender, RenamedEventArgs e)
        {
            // Both paths are normalised with CorrectFolderName, the same form CheckFolderDepth and
            // the folder controls receive. Only the new path's depth is checked.
            var sPath = e.FullPath;
            var sOldPath = e.OldFullPath;

            sPath = Globals.CorrectFolderName(sPath);
            sOldPath = Globals.CorrectFolderName(sOldPath);

            log.Info("Effect folders watcher: Folder renamed: " + sOldPath + " to " + sPath);

            if (!CheckFolderDepth(sPath)) return;

            for (Int32 i = 0; i < m_aItems.Count; i++)
            {
                if (m_aItems[i].HandleRenameFolder(sOldPath, sPath))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// First lets a control drop whatever it held under the deleted path, then removes a
        /// control whose folder is exactly that path.
        /// </summary>
        private void onFolderDeleted(object sender, FileSystemEventArgs e)
        {
            var sPath = e.FullPath;
            sPath = Globals.CorrectFolderName(sPath);

            log.Info("Effect folders watcher: Folder deleted: " + sPath);

            if (!CheckFolderDepth(sPath)) return;

            for (Int32 i = 0; i < m_aItems.Count; i++)
            {
                if (m_aItems[i].HandleDeleteFolder(sPath))
                {
                    break;
                }
            }

            for (Int32 i = 0; i < m_aItems.Count; i++)
            {
                if (m_aItems[i].IsExactFolder(sPath))//root folder is not used any more
                {
                    var itemToRemove = m_aItems[i];
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        m_aItems.Remove(itemToRemove);
                    }));
                    break;
                }
            }
        }

        /// <summary>
        /// A control that already covers the new folder absorbs it. Otherwise the folder becomes a
        /// new list entry, but only if it already holds .cube files at some depth, because an empty
        /// new folder shows nothing.
        /// </summary>
        private void onFolderCreated(object sender, FileSystemEventArgs e)
        {
            String sFolder = e.FullPath;
            sFolder = Globals.CorrectFolderName(sFolder);

            log.Info("Effect folders watcher: Folder created: " + sFolder);

            if (!CheckFolderDepth(sFolder)) return;

            for (Int32 i = 0; i < m_aItems.Count; i++)
            {
                if (m_aItems[i].HandleAddFolder(sFolder))
                {
                    return;
                }
            }

            // The scan is recursive because a folder can arrive already filled, for example when
            // it is moved or copied in.
            var aFiles = Directory.GetFiles(sFolder, "*.cube", SearchOption.AllDirectories).ToList();
            if (aFiles.Count > 0 && m_aItems.Count <= FoldersInRoot)//only one level
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    m_aItems.Add(new ImageEffectsSubFolderCtrl(sFolder, true, true, aFiles, this, this, this));
                }));
            }
        }

        /// <summary>
        /// For each root, top-level .cube files form one control with false, false flags. Each
        /// immediate subfolder forms a control with true, true flags that holds all .cube files
        /// beneath it, so deeper folders are merged into their first-level ancestor. Files are
        /// matched by their lowercased names ending in .cube.
        /// </summary>
        private void startFolderCollectors()
        {
            try
            {
                for (Int32 i = 0; i < m_aRootFolders.Count; i++)
                {
                    String sFolderPath = m_aRootFolders[i];

                    List<String> items = null;
                    List<String> newfiles = new List<String>();

                    items = Directory.GetFiles(sFolderPath, "*.*", SearchOption.TopDirectoryOnly).ToList();

                    for (Int32 j = 0; j < items.Count; j++)
                    {
                        if (items[j].ToLower().EndsWith(".cube"))
                        {
                            newfiles.Add(items[j]);
                        }
                    }
                    if (newfiles.Count > 0)
                    {
                        m_aItems.Add(new ImageEffectsSubFolderCtrl(sFolderPath, false, false, newfiles, this, this, this));
                    }

                    var folders = Directory.GetDirectories(sFolderPath, "*.*", SearchOption.TopDirectoryOnly);

                    foreach (string sFolder in folders)
                    {
                        newfiles.Clear();
                        items = Directory.GetFiles(sFolder, "*.*", SearchOption.AllDirectories).ToList();
                        for (Int32 j = 0; j < items.Count; j++)
                        {
                            if (items[j].ToLower().EndsWith(".cube"))
                            {
                                newfiles.Add(items[j]);
                            }
                        }
                        if (newfiles.Count > 0 && m_aItems.Count <= FoldersInRoot)
                        {
                            m_aItems.Add(new ImageEffectsSubFolderCtrl(sFolder, true, true, newfiles, this, this, this));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }

        /// <summary>
        /// Closes the panels of deselected folders, then keeps only the first newly added folder
        /// selected, so that at most one items panel is open.
        /// </summary>
        private void ImageEffects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                for (Int32 i = 0; i < e.RemovedItems.Count; i++)
                {
                    var folderCtrl = (ImageEffectsSubFolderCtrl)e.RemovedItems[i];
                    folderCtrl?.ShowItemsPanel(false, "");
                }
            }
            if (e.AddedItems.Count > 0)
            {
                var folderCtrl = (ImageEffectsSubFolderCtrl)e.AddedItems[0];
                // Iterates over an ArrayList copy because removing from SelectedItems while
                // enumerating it directly would throw.
                foreach (var item in new ArrayList(ParentFolderListBox.SelectedItems))
                {
                    if (item != folderCtrl)
                    {
                        var removeItem = (ImageEffectsSubFolderCtrl)item;
                        ParentFolderListBox.SelectedItems.Remove(removeItem);
                    }
                }

                // Checked again because the loop above changes SelectedItems. When the folder is
                // still selected, the current picture is passed in before its panel opens.
                if (ParentFolderListBox.SelectedItems.Contains(folderCtrl))
                {
                    folderCtrl.SetImageUri(m_ActualPictureUri);
                    folderCtrl?.ShowItemsPanel(true, "");
                }
            }
            // Marked handled so that the selection event does not bubble on to enclosing
            // selectors.
            e.Handled = true;
            UpdateLayout();
        }

        /// <summary>
        /// Returns "" when nothing is selected, and Reload and the apply and cancel paths treat
        /// that as no effect chosen.
        /// </summary>
        private String GetSelectedEffectsUri()
        {
            if (ParentFolderListBox.SelectedItems.Count > 0)
            {
                var folderCtrl = (ImageEffectsSubFolderCtrl)ParentFolderListBox.SelectedItems[0];
                if (folderCtrl != null)
                {
                    return folderCtrl.GetSelectedEffectsUri();
                }
            }
            return "";
        }

        /// <summary>
        /// This panel is passed to each folder control as its handler, so their effect choices
        /// reach the live handler through here; nothing is sent while that handler is null.
        /// </summary>
        public void UpdateImageEffectsAction(string sEffectUri, bool bInvalidateControls)
        {
            m_LiveImageEffectsActionHandler?.UpdateImageEffectsAction(sEffectUri, bInvalidateControls);
        }

        /// <summary>
        /// Updates this panel's layout first, then asks the parent to do the same, so that size
        /// changes from an opened folder reach the outer panel.
        /// </summary>
        public void RefreshLayout()
        {
            UpdateLayout();
            m_ParentPanel?.RefreshLayout();
        }
    }
}

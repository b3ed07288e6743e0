/*
 * Brings images into the main window's file list, saves edits to the current image and forwards
 * settings reads and writes to PoApp.Instance. Window_Loaded registers keyboard shortcuts, builds
 * the tab menu, the file list box and the viewers, then fills the places list from the remembered
 * folder. Files and folders arrive through the open-file and folder dialogs, are filtered with
 * GuessCanHandleFile and passed to m_fileListBox, which expands the top grid row once when it
 * first holds more than one file or gets a folder. Before a folder or file change,
 * ensureChangesSaved offers to save through handleSaveChanges, which turns file watchers off
 * around the write and then reports the rename or change back to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Ash_Inet;
using Ash_Lang2.Interop;
using Common.Logging;
using Photooptimizer.classes;
using Photooptimizer.Controls;
using Photooptimizer.Dialogs;
using Photooptimizer.Interop.classes;
using Microsoft.Win32;
using Peru;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Input;
using System.IO;
using System.Windows.Documents;
using Point = System.Windows.Point;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;




namespace Photooptimizer
{
    public partial class MainWindow : Window, IMainWindow, classes.IFileListInfoProvider, classes.IRotationActionHandler, System.ComponentModel.INotifyPropertyChanged
    {
        #region helper functions



        /// <summary>
        /// Selects the entry at index in the file list; until createFileListBox has created
        /// m_fileListBox this does nothing.
        /// </summary>
        private void setCurrFileIndex(int index)
        {
            if (m_fileListBox == null)
            {
                return;
            }

            m_fileListBox.SelectItem(index, true);
        }

        /// <summary>
        /// Closes open tool actions, then saves the current image through m_ActualImageProcessor.
        /// On a read-only medium nothing is written and the user is offered HandleSaveAs instead.
        /// bReload false is what ensureChangesSaved uses, since it only needs the write; true also
        /// adopts a renamed Uri, reloads the images and redraws the viewer.
        /// </summary>
        private void handleSaveChanges(bool bReload)
        {
            mainToolMenu.closeAllActions();

            if (m_ActualImageProcessor == null)
            {
                return;
            }




            if (PoApp.Instance.IsFileOnReadOnlyMedium(m_SelectedImageUri))
            {
                string sMessage = Lang.@_("Photooptimizer.Mainwindow.cannotSave.text", "The file '%NAME%' cannot be saved because it is on a read-only medium. Would you like to save it to a different location?\n\nNote that the program will then simply save a modified version of the file to the new location. The program will not modify the original file and will not make a backup of it either.\n\nSave to another location?");
                sMessage = sMessage.Replace("%NAME%", m_SelectedImageUri.Filename);
                if (new POMessagebox(Lang.@_("Photooptimizer.Mainwindow.cannotSave.title", "Cannot save"), sMessage, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.YesNo).HandleShowModalDarkenParent())
                {
                    HandleSaveAs();
                }
            }
            else
            {
                int nOpResult = 0;

                // Watchers stay off while saveChanges writes, and the list is then told about the
                // result explicitly: as a rename when the processor returns a different Uri,
                // otherwise as a change to the selected file. A null return is treated as a change
                // too.
                DisableFileWatchers();
                Peru.Uri imgUriNew = m_ActualImageProcessor.saveChanges(ref nOpResult);

                if ((imgUriNew != null) && (!imgUriNew.Equals(m_SelectedImageUri)))
                {
                    EnableFileWatchersByRenamedUri(m_SelectedImageUri, imgUriNew);
                }
                else
                {
                    EnableFileWatchersByChangedUri(m_SelectedImageUri);
                }



                // now the changes to the image have been written

                if (nOpResult != 0)
                {
                    // A nonzero nOpResult from saveChanges gets the same offer to save elsewhere
                    // as the read-only case, and the method stops before touching
                    // m_SelectedImageUri or the viewer; the watchers were already re-enabled
                    // above.
                    string sMessage = Lang.@_("Photooptimizer.Mainwindow.cannotSave.text", "The file '%NAME%' cannot be saved because it is on a read-only medium. Would you like to save it to a different location?\n\nNote that the program will then simply save a modified version of the file to the new location. The program will not modify the original file and will not make a backup of it either.\n\nSave to another location?");
                    sMessage = sMessage.Replace("%NAME%", m_SelectedImageUri.Filename);
                    if (new POMessagebox(Lang.@_("Photooptimizer.Mainwindow.cannotSave.title", "Cannot save"), sMessage, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.YesNo).HandleShowModalDarkenParent())
                    {
                        HandleSaveAs();
                    }
                    return;
                }

                // update actual uri
                if ((imgUriNew != null) && (!m_SelectedImageUri.Equals(imgUriNew)) & bReload)
                {
                    // Only a reloading save switches m_SelectedImageUri to the returned Uri; with
                    // bReload false the old value is kept even when the file was renamed.
                    m_SelectedImageUri = imgUriNew;																					// it has to be updated after selection change 
                }


                // reload actual image
                if (bReload)
                {
                    // Reloads the images, forces mainView to repaint and refreshes which commands
                    // are enabled.
                    updateImages(true, /*bRemember*/true, true);
                    mainView.InvalidateVisual();

                    HandleUpdateEnable();
                }
            }
        }



        /// <summary>
        /// Asks whether to save pending edits. No clears the images without saving; Yes saves
        /// without reloading. Returns true on every path, including when there were no changes, so
        /// callers that test the result continue in all cases.
        /// </summary>
        private bool ensureChangesSaved()
        {
            if (HasUnsavedChanges())
            {
                HandleGCCollect();                  // this is necessary for the metadata editor, otherwise listbox doesn't update

                string sMessage = Lang.@_("Photooptimizer.Mainwindow.SaveChanges.Message", "You have made changes to the current file. Would you like to save them?");
                if (!new POMessagebox(Lang.@_("Photooptimizer.Mainwindow.SaveChanges.Caption", "Save changes?"), sMessage, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.YesNo).HandleShowModalDarkenParent())
                {
                    clearImages();
                    HandleGCCollect();                 // this is necessary for the metadata editor, otherwise listbox doesn't update
                }
                else
                {
                    handleSaveChanges(false);
                }
            }


            return true;
        }

        /// <summary>
        /// handleSaveChanges calls this just before writing and then re-enables the watchers
        /// through one of the two EnableFileWatchers methods below.
        /// </summary>
        public void DisableFileWatchers()
        {
            if (m_fileListBox != null)
            {
                m_fileListBox.DisableWatchers();
            }
        }

        /// <summary>
        /// Turns watchers back on, then moves the list entry from oldUri to newUri; with either Uri
        /// null only the watchers are re-enabled.
        /// </summary>
        public void EnableFileWatchersByRenamedUri(Peru.Uri oldUri, Peru.Uri newUri)
        {
            if (m_fileListBox == null)
            {
                return;
            }

            // make sure file watchers are enabled
            m_fileListBox.EnableWatchers();

            // notify file list box
            if (oldUri != null && newUri != null)
            {
                m_fileListBox.HandleFileRenamed(oldUri, newUri);
            }
        }

        /// <summary>
        /// Turns watchers back on and tells the list that changedUri was rewritten; a null Uri only
        /// re-enables the watchers.
        /// </summary>
        public void EnableFileWatchersByChangedUri(Peru.Uri changedUri)
        {
            if (m_fileListBox == null)
            {
                return;
            }

            // make sure file watchers are enabled
            m_fileListBox.EnableWatchers();

            // notify file list box
            if (changedUri != null)
            {
                m_fileListBox.HandleFileChanged(changedUri);
            }
        }

        /// <summary>
        /// Each call creates a new RoutedCommand named sName, owned by MainWindow and carrying the
        /// one gesture; every binding shares ShortCutsExecuted, so only the command name differs
        /// between them.
        /// </summary>
        private void AddShortCut(KeyGesture Gesture, string sName)
        {
            CommandBindings.Add(new CommandBinding(new RoutedCommand(sName, typeof(MainWindow)) { InputGestures = { Gesture } }, ShortCutsExecuted));
        }


        #endregion


        /// <summary>
        /// Setup order matters here: InitTabMenu sets m_TabItem before showSelectionBox uses it,
        /// and CheckFirstStart clears the stored flag as it reads it, so UpdateContextMenu runs
        /// only on the first start recorded in the settings.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            #region shortcuts
            AddShortCut(new KeyGesture(Key.F1), "F1");
            AddShortCut(new KeyGesture(Key.F5), "F5");
            AddShortCut(new KeyGesture(Key.Right), "Right");
            AddShortCut(new KeyGesture(Key.Left), "Left");
            AddShortCut(new KeyGesture(Key.Up), "Up");
            AddShortCut(new KeyGesture(Key.Down), "Down");
            AddShortCut(new KeyGesture(Key.Delete), "Delete");
            AddShortCut(new KeyGesture(Key.Z, ModifierKeys.Control), "Z");
            AddShortCut(new KeyGesture(Key.O, ModifierKeys.Control), "OpenFile");
            AddShortCut(new KeyGesture(Key.O, ModifierKeys.Control | ModifierKeys.Shift), "OpenFolder");
            AddShortCut(new KeyGesture(Key.S, ModifierKeys.Control), "S");
            AddShortCut(new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift), "SaveAs");
            AddShortCut(new KeyGesture(Key.H, ModifierKeys.Control), "RotateRight");
            AddShortCut(new KeyGesture(Key.G, ModifierKeys.Control), "RotateLeft");
            AddShortCut(new KeyGesture(Key.OemPlus, ModifierKeys.Control), "Plus");
            AddShortCut(new KeyGesture(Key.OemMinus, ModifierKeys.Control), "Minus");
            // Ctrl with the numeric keypad + and - registers second commands under the same names
            // as the main-keyboard Plus and Minus above.
            AddShortCut(new KeyGesture(Key.Add, ModifierKeys.Control), "Plus");
            AddShortCut(new KeyGesture(Key.Subtract, ModifierKeys.Control), "Minus");
            AddShortCut(new KeyGesture(Key.B, ModifierKeys.Control), "B");
            AddShortCut(new KeyGesture(Key.A, ModifierKeys.Control), "A");
            #endregion

            // A nonzero debuglog setting lets the log record every level; the default 0 leaves the
            // log level unchanged.
            if (LoadInt("debuglog", 0) != 0) ((Peru.Log)Peru.LogManager.Instance).MinLogLevel = Peru.Log.LogLevel.LL_ALL;





            m_bIsfirstStart = CheckFirstStart();

            this.FilesListBox.Style = null;

            InitTabMenu();
            m_TabItem.showSelectionBox(true);

            HandleDarkenEffect(false);

            if (m_bIsfirstStart)
            {
                UpdateContextMenu();
            }

            updateUserToolControl();
            createFileListBox();
            InitPictureViewers();
            initscreenbuttonmode();

            UpdateUsability();
            // The engine fills the places list and selects the remembered folder in it.
            specialPlaces.Init();
            // The remembered folder is stored as a native path, so it is converted to a Uri before
            // the places list selects it.
            PoApp.Instance.FillPlacesList(specialPlaces, Peru.Pathes.NativePathToUri(LoadString(Globals.REG_LASTFOLDER, "")));

            Photooptimizer.Dialogs.SettingsDialog.LogSettings();
        }





        /// <summary>
        /// Builds and sends a problem report. The report's file list is cleared first, so only
        /// files added below are attached. With bForceAllFiles every log and crash file is
        /// attached; otherwise, only when crash logs exist, the current log and all crash files
        /// are; with neither, the report goes without files.
        /// </summary>
        private void SendReport(string sThoughts, string sSpecialTitle, bool bForceAllFiles)
        {
            // always reset report when sending
            Ash_Inet2.ainet_ProblemReportClearFiles();





            if (bForceAllFiles || ((App)App.Current).HasCrashLogs())
            {
                // files will be send if log has not been cleared
                string[] aFilenames;
                if (bForceAllFiles)
                {
                    aFilenames = ((App)System.Windows.Application.Current).GetLogFileList_AllLogsAndAllCrashes();
                }
                else
                {
                    aFilenames = ((App)App.Current).GetLogFileList_ActualLogAndAllCrashes();
                }

                foreach (string sName in aFilenames)
                {
                    Ash_Inet2.ainet_ProblemReportAddFile(sName);
                }
            }



            // EnsureHandle creates the window handle if it does not exist yet and passes it to the
            // send call; the helper is kept in m_ashInetWindowInteropHelper.
            m_ashInetWindowInteropHelper = new WindowInteropHelper(this);
            Ash_Inet2.ainet_ProblemReportSend(m_ashInetWindowInteropHelper.EnsureHandle());
        }



        /// <summary>
        /// Replaces %APPNAME% in the translated label with Codeman.ApplicationName, so "Open with
        /// %APPNAME%" becomes "Open with " followed by that name, and hands the text to
        /// PoApp.UpdateContextMenuEntries.
        /// </summary>
        private void UpdateContextMenu()
        {
            string sText = Lang.@_("Photooptimizer.ContextMenu.Text", "Open with %APPNAME%");
            sText = sText.Replace("%APPNAME%", Codeman.ApplicationName);
            Photooptimizer.Interop.classes.PoApp.Instance.UpdateContextMenuEntries(sText);
        }

        /// <summary>
        /// Reads the first-start flag with a default of 1, so a missing entry counts as a first
        /// start, then stores 0 at once. A missing entry therefore gives true on the first call and
        /// false on every later call.
        /// </summary>
        private bool CheckFirstStart()
        {
            // check first start
            bool bIsfirstStart = LoadInt(Globals.REG_FIRSTSTART, 1) != 0;
            StoreInt(Globals.REG_FIRSTSTART, 0);
            return bIsfirstStart;
        }



        #region public  functions



        /// <summary>
        /// Searches this window and the resource tree above it; TryFindResource returns null
        /// instead of throwing when the key is missing.
        /// </summary>
        public object loadResource(string sResourceName)
        {
            return this.TryFindResource(sResourceName);
        }

        /// <summary>
        /// This and the other settings accessors below only delegate to PoApp.Instance; the window
        /// keeps no copy of the values.
        /// </summary>
        public void StoreString(string sName, string sValue)
        {
            PoApp.Instance.StoreString(sName, sValue);
        }

        public string LoadString(string sName, string sDefault)
        {
            return PoApp.Instance.LoadString(sName, sDefault);
        }

        /// <summary>
        /// A null bValue is stored as 0, the same as false; true becomes 1.
        /// </summary>
        public void StoreBool(string sName, bool? bValue)
        {
            int nValue = bValue.GetValueOrDefault() ? 1 : 0;
            StoreInt(sName, nValue);
        }

        public void StoreInt(string sName, int nValue)
        {
            PoApp.Instance.StoreInt(sName, nValue);
        }

        public int LoadInt(string sName, int nDefault)
        {
            return PoApp.Instance.LoadInt(sName, nDefault);
        }


        public Int64 LoadInt64(string sName, Int64 nDefault)
        {
            return PoApp.Instance.LoadInt64(sName, nDefault);
        }

        public void StoreInt64(string sName, Int64 nValue)
        {
            PoApp.Instance.StoreInt64(sName, nValue);
        }

        /// <summary>
        /// These go to PoApp's separate System methods, not to StoreString and LoadString.
        /// </summary>
        public void StoreSystemString(string sName, string sValue)
        {
            PoApp.Instance.StoreSystemString(sName, sValue);
        }

        public string LoadSystemString(string sName, string sDefault)
        {
            return PoApp.Instance.LoadSystemString(sName, sDefault);
        }



        /// <summary>
        /// Builds the tab row in toolTabMenuPanel from the PoApp features: an optional Favorites
        /// tab, then Basics, which is always added and becomes m_TabItem, then further tabs only
        /// when bMultipleTabMenus is set. With a single tab menu Basics is hidden but still drives
        /// the tool menu. In design mode only the menu structures are initialized and no tabs are
        /// added.
        /// </summary>
        private void InitTabMenu()
        {
            mainToolMenu.InitMenuStructures();
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                var appFeatures = PoApp.Instance.Features;

                TabMenuItem tabItem = new TabMenuItem();


                if (appFeatures.bShowFavorites)
                {
                    tabItem.setValue(Lang._to("Photooptimizer.Menu.Favorites", "Favorites", tabItem, TabMenuItem.TitleProperty), MainCommands.mn_favorites);
                    tabItem.SetRightSymbol("★");
                     
                    toolTabMenuPanel.Children.Add(tabItem);
                }


                // Multiple Tab Menus
                tabItem = new TabMenuItem();
                tabItem.setValue(Lang._to("Photooptimizer.Menu.Basics", "Basics", tabItem, TabMenuItem.TitleProperty), MainCommands.mn_bas);
                toolTabMenuPanel.Children.Add(tabItem);
                m_TabItem = tabItem;


                if (appFeatures.bMultipleTabMenus)
                {
                    tabItem = new TabMenuItem();
                    tabItem.setValue(Lang._to("Photooptimizer.Menu.Correction", "Correction", tabItem, TabMenuItem.TitleProperty), MainCommands.mn_bas_colorcorr);
                    toolTabMenuPanel.Children.Add(tabItem);

                    tabItem = new TabMenuItem();
                    tabItem.setValue(Lang._to("Photooptimizer.Menu.Face", "Face", tabItem, TabMenuItem.TitleProperty), MainCommands.mn_face);
                    toolTabMenuPanel.Children.Add(tabItem);


                    tabItem = new TabMenuItem();
                    tabItem.setValue(Lang._to("Photooptimizer.Menu.Effects", "Effects", tabItem, TabMenuItem.TitleProperty), MainCommands.mn_eff);
                    toolTabMenuPanel.Children.Add(tabItem);




                    // The Filter / LUTs tab is added when either of the two toolbar feature flags
                    // is set.
                    if (appFeatures.bAllowOnlyPOPro26CommandsInToolbar || appFeatures.bAllowOnlyPO11CommandsInToolbar)
                    {
                        tabItem = new TabMenuItem();
                        tabItem.setValue(Lang._to("Photooptimizer.CMainWindow.FilterLut", "Filter / LUTs", tabItem, TabMenuItem.TitleProperty), MainCommands.mn_filter_lutfiles);
                        toolTabMenuPanel.Children.Add(tabItem);
                    }



                    tabItem = new TabMenuItem();
                    tabItem.setValue(Lang._to("Photooptimizer.Menu.Manipulate", "Manipulate", tabItem, TabMenuItem.TitleProperty), MainCommands.mn_eff_manipulate);
                    toolTabMenuPanel.Children.Add(tabItem);

                    tabItem = new TabMenuItem();
                    tabItem.setValue(Lang._to("Photooptimizer.Menu.Export", "Export", tabItem, TabMenuItem.TitleProperty), MainCommands.mn_export);
                    toolTabMenuPanel.Children.Add(tabItem);

                    toolTabMenuPanel.UpdateLayout();
                }
                else
                {
                    m_TabItem.Visibility = Visibility.Hidden;
                }

                // The tool menu starts with the commands of m_TabItem, which at this point is the
                // Basics tab.
                mainToolMenu.fillActualToolMenu(m_TabItem.MainCommand);

            }
        }

        /// <summary>
        /// Switches the tool menu when a different tab is chosen; picking the current tab returns
        /// at once. Open actions are closed first, each tab's selection box is set by whether its
        /// command matches, and the matching tab becomes m_TabItem. If no tab has the command, all
        /// boxes are cleared and m_TabItem keeps its old tab.
        /// </summary>
        public void handleToolTabMenuItem(MainCommands command, TabMenuItem tabItem)
        {
            if (m_TabItem.MainCommand == command)
            {
                return;
            }

            mainToolMenu.closeAllActions(true);

            foreach (TabMenuItem item in toolTabMenuPanel.Children)
            {
                item.showSelectionBox(item.MainCommand == command);



                if (item.MainCommand == command)
                {
                    m_TabItem = item;
                }
            }


            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                mainToolMenu.fillActualToolMenu(m_TabItem.MainCommand);
            }



        }


        /// <summary>
        /// Lets CMainMenuFactory fill mainMenu from m_MenuItemData.
        /// </summary>
        private void InitMainMenu()
        {
            CMainMenuFactory factory = new CMainMenuFactory(m_MenuItemData);
            factory.Init(mainMenu);
        }


        /// <summary>
        /// Wraps the XAML FilesListBox in a FileListBox, gives it to the state and slider controls,
        /// and refreshes the information label whenever the list's collection changes.
        /// </summary>
        private void createFileListBox()
        {
            m_fileListBox = new FileListBox(FilesListBox);
            FileListStateControl.Init(m_fileListBox);
            FileListSliderCtrl.Init(m_fileListBox);
            m_fileListBox.CollectionChanged += m_fileListBox_CollectionChanged;
        }

        private void m_fileListBox_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            updateInformationLabel();
        }

        /// <summary>
        /// Picks one of three translated templates by selection count (0, 1, or more) and fills in
        /// %ITEMS% and %SELECTED%. With 12 files and 3 selected, the multi-selection template is
        /// used with 12 and 3; GetSelectedCount is called again for the number.
        /// </summary>
        private void updateInformationLabel()
        {
            string inform;
            switch (m_fileListBox.GetSelectedCount())
            {
                case 0:
                    {
                        inform = m_sInformationTranslationStringNoSelection;
                        break;
                    }
                case 1:
                    {
                        inform = m_sInformationTranslationStringSingle;
                        break;
                    }
                default:
                    {
                        inform = m_sInformationTranslationString;
                        break;
                    }
            }


            informationLabel.Content = inform.Replace("%ITEMS%", m_fileListBox.GetItemCount().ToString()).Replace("%SELECTED%", m_fileListBox.GetSelectedCount().ToString());

        }

        #region navigation Control


        /// <summary>
        /// This and addFiles below only call setSelectedFolder and return true in every case.
        /// </summary>
        private bool setCurrentFolderUri(Peru.Uri uri)
        {
            setSelectedFolder(uri);
            return true;
        }

        private bool addFiles(Peru.Uri uri)
        {
            setSelectedFolder(uri);
            return true;
        }





        /// <summary>
        /// A places selection first offers to save pending edits, then goes through
        /// setSelectedFolder.
        /// </summary>
        void IMainWindow.onSpecialPlacesSelectionChanged(Peru.Uri selctedUri)
        {
            if (!ensureChangesSaved())
            {
                return;
            }
            setCurrentFolderUri(selctedUri);
        }


        /// <summary>
        /// Remembers the folder as REG_LASTFOLDER unless it lies inside the backup database folder.
        /// In that case an error is shown and the selection falls back to the stored last folder,
        /// if it is a file-scheme Uri that exists and lies outside the database folder, else to the
        /// desktop. Each fallback calls back into this method through setCurrentFolderUri, so it is
        /// the fallback folder that gets stored.
        /// </summary>
        public void setSelectedFolder(Peru.Uri selectedUri)
        {
            if (!ensureChangesSaved())
            {
                return;
            }
            // uri to path
            string sPath = Peru.Pathes.UriToNativePath(selectedUri);

            // check paths
            Peru.Uri uriLibraryDatabaseFolder = PoApp.Instance.GetDatabaseFolder(m_ActualImageProcessor);
            // With no database folder the check is skipped and every path is stored.
            if (uriLibraryDatabaseFolder != null)
            {
                string sLibraryDatabaseFolderPath = Peru.Pathes.UriToNativePath(uriLibraryDatabaseFolder);
                if (classes.utils.common.isChildOf(sPath, sLibraryDatabaseFolderPath))
                {
                    string sCaption = Lang.@_("Photooptimizer.DatabaseSelected.Error.Title", "Error");
                    string sMessage = Lang.@_("Photooptimizer.MDatabaseSelected.Error.Message", "The backup database folder can't be selected.");
                    new POMessagebox(sCaption, sMessage, POMessagebox.MessageImage.Error, POMessagebox.MessageButton.OK).HandleShowModalDarkenParent();


                    //==> selected folder selection error.  // the choosen folder is the backup folder
                    string sLastFolder = LoadString(Photooptimizer.classes.Globals.REG_LASTFOLDER, "");
                    // An empty stored value skips straight to the desktop fallback.
                    if (sLastFolder.Length > 0)
                    {
                        Peru.Uri uriLastFolder = Peru.Pathes.NativePathToUri(sLastFolder);
                        if (Pathes.GetScheme(uriLastFolder).Equals("file") && Peru.System.FolderExists(uriLastFolder))
                        {
                            if (!classes.utils.common.isChildOf(sLastFolder, sLibraryDatabaseFolderPath))
                            {
                                // last folder was correct
                                setCurrentFolderUri(uriLastFolder);
                                return;
                            }
                        }
                    }

                    //==> select Desktop

                    Peru.Uri uriDesktop = Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.UFT_DESKTOP);
                    setCurrentFolderUri(uriDesktop);
                    return;
                }
            }

            // The native path is stored, not the Uri; Window_Loaded and HandleBrowseActiveFolder
            // convert it back with NativePathToUri.
            StoreString(global::Photooptimizer.classes.Globals.REG_LASTFOLDER, sPath);
        }




        /// <summary>
        /// Starts the indicator animation and the storyboard that shows it;
        /// onFileListViewFillCompleted plays the matching hide and end storyboards.
        /// </summary>
        void IMainWindow.onStartFileListBoxProgressIndicator()
        {
            BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["startFilelistProgressIndicator"]);
            BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["ShowFileListBoxProgressIndicator"]);
        }




        /// <summary>
        /// A fill with zero items clears the images so nothing from the previous list stays on
        /// screen; command enabling is refreshed in either case.
        /// </summary>
        void IMainWindow.onFileListViewFillCompleted(int nItemCount)
        {
            if (nItemCount == 0)
            {
                clearImages();
            }

            BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["HideFileListBoxProgressIndicator"]);
            BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["endFilelistProgressIndicator"]);

            HandleUpdateEnable();
        }



        /// <summary>
        /// The file-type checks and thumbnail loading below are forwarded to PoApp unchanged.
        /// </summary>
        public Boolean GuessCanHandleFile(Peru.Uri uri)
        {


            return PoApp.Instance.GuessCanHandleFile(uri);
        }

        public Boolean GuessWindowsCanPrintFile(Peru.Uri uri)
        {

            return PoApp.Instance.GuessWindowsCanPrintFile(uri);
        }

        /// <summary>
        /// The item scale is only held in m_fFileListScaleValue; setting it triggers no relayout
        /// here.
        /// </summary>
        public double GetFileListItemScaleValue()
        {
            return m_fFileListScaleValue;
        }

        public void SetFileListItemScaleValue(double fValue)
        {
            m_fFileListScaleValue = fValue;
        }



        /// <summary>
        /// nErrorCode is filled by PoApp through the ref parameter.
        /// </summary>
        public BitmapSource LoadThumbnail(Peru.Uri uri, int maxSize, ref int nErrorCode)
        {



            return PoApp.Instance.LoadThumbnail(uri, maxSize, ref nErrorCode);
        }


        #endregion

        #endregion


        /// <summary>
        /// Passes the scroll viewer's size change on to mainView.
        /// </summary>
        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            mainView.OnSizeChanged(e);
        }


        /// <summary>
        /// Adds one supported file and makes it the only selection; an unsupported file is dropped
        /// without a message, unlike in AddFilesToList. The list area is expanded once, when the
        /// file joins a list that already has at least one item, so a count of 1 before the add
        /// expands it and a count of 0 does not.
        /// </summary>
        private void addFiletoListAndExclusiveSelect(Peru.Uri File)
        {
            if (m_fileListBox == null)
            {
                return;
            }

            // check if file type is supported
            if (!GuessCanHandleFile(File))
            {
                return;
            }

            if (!m_bFileListAutoExpandedOnce && m_fileListBox.GetItemCount() > 0)
            {
                m_bFileListAutoExpandedOnce = true;
                TopGridSplitter_MouseDoubleClick(null, null);
            }

            // deselect all items before adding new file
            m_fileListBox.UnSelectAllItems();

            // add file and select it
            m_fileListBox.AddFileAndSelect(File);
        }



        /// <summary>
        /// Keeps only the files GuessCanHandleFile accepts and shows a single information message
        /// if any were dropped; for example, 5 chosen files with 2 unsupported give one message and
        /// 3 added files.
        /// </summary>
        private void AddFilesToList(List<Peru.Uri> aFilesIn)
        {
            if (m_fileListBox == null)
            {
                return;
            }


            // remove files that are not supported
            List<Peru.Uri> aFiles = new List<Peru.Uri>();
            for (int i = 0; i < aFilesIn.Count(); i++)
            {
                if (GuessCanHandleFile(aFilesIn[i]))
                {
                    aFiles.Add(aFilesIn[i]);
                }
            }

            if (aFiles.Count != aFilesIn.Count)
            {
                string smessage = Lang.@_("pop.loadImageInfo", "Could not load the image. It is possible that the file format is not supported.");

                new POMessagebox(Lang.@_("Photooptimizer.Information.Title", "Information"), smessage, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK).HandleShowModalDarkenParent();
            }

            // must expand top before, otherwise there might be on easy way the listbox gets a value of 38
            if (!m_bFileListAutoExpandedOnce && m_fileListBox.GetItemCount() + aFiles.Count > 1)
            {
                // The flag is only ever set to true in these methods, so this expansion happens at
                // most once, as soon as the list would hold more than one file, for example 1
                // existing plus 1 new.
                m_bFileListAutoExpandedOnce = true;
                TopGridSplitter_MouseDoubleClick(null, null);
            }

            m_fileListBox.AddFiles(aFiles);
        }

        // A folder fills the list in the background, so the list is expanded before, as AddFilesToList does.
        private void AddFolderToList(string sFolder)
        {
            if (!m_bFileListAutoExpandedOnce)
            {
                m_bFileListAutoExpandedOnce = true;
                // Animates FirstRow to m_LastFirstRowLength over 0.2 instead of going through the
                // splitter double-click handler used for files.
                new Common.GridRowAnimation().HandleAnimation(FirstRow, m_LastFirstRowLength, 0.2);
            }
            // m_bAllowedAddSubfolder decides whether the folder's subfolders are added too.
            m_fileListBox.AddFolder(sFolder, m_bAllowedAddSubfolder);
        }



        /// <summary>
        /// Closes tool actions and clears the images first, then stops any loading before the list
        /// is emptied.
        /// </summary>
        private void HandleClearImageList()
        {
            mainToolMenu.closeAllActions(true);
            clearImages();

            if (m_fileListBox != null)
            {
                m_fileListBox.BreakLoading();
                m_fileListBox.ClearFileList();
            }
        }


        /// <summary>
        /// Dispatcher.Invoke waits for the delegate, so m_bBlockSelectionChange is true for the
        /// whole removal and false again before the single UpdateSelectionChange call that follows
        /// it.
        /// </summary>
        public void HandleRemoveFiles()
        {
            m_bBlockSelectionChange = true;
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                mainToolMenu.closeAllActions(true);

                if (m_fileListBox != null)
                {
                    if (m_fileListBox.GetSelectedCount() > 0)
                    {
                        m_fileListBox.BreakLoading();
                        m_fileListBox.RemoveSelectedFiles();
                    }
                }

                HandleUpdateEnable();
            }));
            m_bBlockSelectionChange = false;
            UpdateSelectionChange();
        }

        /// <summary>
        /// Removes the entry for uri after closing tool actions; the removal happens only while at
        /// least one item is selected, whether or not uri is among the selected items.
        /// </summary>
        public void HandleRemoveFile(Peru.Uri uri)
        {
            mainToolMenu.closeAllActions(true);
            if (m_fileListBox != null)
            {
                if (m_fileListBox.GetSelectedCount() > 0)
                {
                    m_fileListBox.BreakLoading();
                    m_fileListBox.RemoveFileFromUri(uri);
                }
            }
        }

        /// <summary>
        /// Shows a multi-select open-file dialog that starts in the remembered open-file folder and
        /// is filtered to loadable extensions, with the window darkened while it is open. An
        /// exception from ShowDialog is swallowed and leaves result at OK. The chosen paths become
        /// Uris and go through AddFilesToList, and the folder of the first path is remembered for
        /// next time.
        /// </summary>
        private void HandleBrowseFile()
        {
            if (!ensureChangesSaved())
            {
                return;
            }

            mainToolMenu.closeAllActions(true);




            //== Browse
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            dialog.InitialDirectory = MainWindow.Instance.LoadString(Globals.REG_OPENFILE_LASTFOLDER, "");
            dialog.Multiselect = true;
            dialog.ShowHelp = false;
            dialog.Filter = MainWindow.Instance.GetSupportedFileExtensionsLoad();

            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.OK;

            HandleDarkenEffect(true);
            try
            {
                result = dialog.ShowDialog();
            }
            catch { }
            HandleDarkenEffect(false);

            //== Open files
            if (result == System.Windows.Forms.DialogResult.OK)
            {

                // Pending edits are checked again after the dialog closes, before the list
                // changes.
                if (ensureChangesSaved())
                {
                    string[] asFileNames = dialog.FileNames;
                    if (asFileNames.Length > 0)
                    {
                        List<Peru.Uri> aFiles = new List<Peru.Uri>();
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            foreach (string s in asFileNames)
                            {
                                aFiles.Add(Peru.Pathes.NativePathToUri(s));
                            }
                        }));


                        if (m_fileListBox != null)
                        {
                            AddFilesToList(aFiles);
                        }

                        // Only the first file's folder is stored as the next starting folder.
                        string sFolder = Path.GetDirectoryName(asFileNames[0]);

                        StoreString(Globals.REG_OPENFILE_LASTFOLDER, sFolder);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as HandleBrowseFile for a single folder: the dialog starts at REG_LASTFOLDER,
        /// and the chosen folder is added with AddFolderToList and stored back as REG_LASTFOLDER.
        /// </summary>
        private void HandleBrowseActiveFolder()
        {
            if (!ensureChangesSaved())
            {
                return;
            }

            mainToolMenu.closeAllActions(true);




            //== Browse
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            Peru.Uri uriActualFolderPath = Peru.Pathes.NativePathToUri(LoadString(Globals.REG_LASTFOLDER, ""));
            if (uriActualFolderPath != null)
            {
                dialog.SelectedPath = Peru.Pathes.UriToNativePath(uriActualFolderPath);
            }
            dialog.Description = Lang.@_("Photooptimizer.Mainwindow.BrowseActiveFolder.Description", "Please select the source folder with the images to be optimized.");

            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.OK;

            HandleDarkenEffect(true);
            try
            {
                result = dialog.ShowDialog();
            }
            catch { }
            HandleDarkenEffect(false);

            //== Open files
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                if (ensureChangesSaved())
                {
                    string sFolder = dialog.SelectedPath;

                    if (m_fileListBox != null)
                    {
                        AddFolderToList(sFolder);
                    }
                    StoreString(Globals.REG_LASTFOLDER, sFolder);
                }

            }
        }

        /// <summary>
        /// Collects the supported file-scheme files in folderPath and, when m_bAllowedAddSubfolder
        /// is set, recursively those in its file-scheme subfolders, in cursor order. When no cursor
        /// can be created, the result holds just the folder Uri itself. Errors during the walk are
        /// logged and the files found so far are returned. The work runs through Dispatcher.Invoke,
        /// which waits for it, so the list is complete when it is returned.
        /// </summary>
        private List<Peru.Uri> GetFilesFromFolder(String folderPath)
        {
            Peru.Uri folderUri = Pathes.NativePathToUri(folderPath);
            FileObjectCursor cursor = FileSystemManager.CreateVirtualFolderContentsCursor(folderUri);
            List<Peru.Uri> aFiles = new List<Peru.Uri>();


            if (cursor == null)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // network path
                    aFiles.Add(folderUri);
                    // This return leaves only the delegate; the method still returns aFiles below.
                    return;
                }));
            }
            else if (folderPath != null && folderPath.Length > 0)
            {
                // Reached only for a non-empty path; a null or empty path with a cursor returns an
                // empty list.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        while (cursor.Next())
                        {
                            // check files
                            if (cursor.IsFile())
                            {
                                Peru.Uri uri = cursor.GetURI();
                                if (Photooptimizer.classes.utils.common.uriHasScheme(uri, "file"))
                                {
                                    if (Instance.GuessCanHandleFile(uri))
                                    {
                                        aFiles.Add(uri);
                                    }
                                }
                            }

                            // check subfolders
                            if (cursor.IsFolder() && m_bAllowedAddSubfolder)
                            {
                                Peru.Uri uri = cursor.GetURI();




                                if (Photooptimizer.classes.utils.common.uriHasScheme(uri, "file"))
                                {
                                    // Each level converts the Uri back to a native path; a
                                    // subfolder with no cursor contributes its own Uri instead of
                                    // files.
                                    List<Peru.Uri> aSubFiles = GetFilesFromFolder(Pathes.UriToNativePath(uri));

                                    if (aSubFiles.Count > 0)
                                    {
                                        foreach (Peru.Uri uri2 in aSubFiles)
                                        {
                                            aFiles.Add(uri2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Exception(ex);
                    }
                }));
            }

            return aFiles;
        }

    }
}

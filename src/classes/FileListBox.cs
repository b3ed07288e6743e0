/*
 * Keeps a WPF ListBox of PreviewItem thumbnails for image files, filled on background workers
 * either from a list of URIs or by walking a folder (optionally recursively), with a cap of
 * m_nPicturesMax items. Each new item is inserted on the ListBox dispatcher at the position chosen
 * by getIndex, and fileListDictionary rejects URIs already listed. Parent folders of loaded files
 * are recorded, and after a fill completes without error, FileSystemWatchers are rebuilt on them
 * so renames, deletions and content changes update the list. Selection is mirrored both ways
 * between the ListBox and PreviewItem.Selected, and item and selection changes are re-raised
 * through CollectionChanged. PrepareBatchProcessing and FinalizeBatchProcessing bracket a batch so
 * watcher events for the URIs selected at its start reload those items instead of removing or
 * adding them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Ash_Lang2.Interop;
using Photooptimizer.classes.utils;
using Photooptimizer.Dialogs;

namespace Photooptimizer.classes
{
    /// <summary>
    /// State is touched from worker threads, watcher threads and the UI thread, guarded by three
    /// locks: m_ListBoxItemsLock for items and selection, m_WatcherLock for watchers and watched
    /// folders, and _FileListLock for the batch snapshot.
    /// </summary>
    class FileListBox : IFileListBox
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Receives every change of listBoxItems, with the collection as sender, plus a Reset from
        /// this instance whenever an item's Selected property changes.
        /// </summary>
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Folder fills and file-list fills use separate workers; AddFiles and AddFileAndSelect
        /// cancel only m_ListFillWorker, and AddFolder cancels only m_FolderListFillWorker, so one
        /// kind of fill does not stop the other.
        /// </summary>
        BackgroundWorker m_ListFillWorker;
        BackgroundWorker m_FolderListFillWorker;

        private ListBox m_ListBox;
        /// <summary>
        /// This collection is the ListBox's ItemsSource, so its order is the display order;
        /// insertions and removals go through the ListBox dispatcher.
        /// </summary>
        private ObservableCollection<classes.PreviewItem> listBoxItems = new ObservableCollection<classes.PreviewItem>();
        private Object m_ListBoxItemsLock = new Object();
        /// <summary>
        /// Used for its keys as the duplicate check before an insert; the value is the Index the
        /// item got when created and is carried to the new key on rename.
        /// </summary>
        private Dictionary<Peru.Uri, int> fileListDictionary = new Dictionary<Peru.Uri, int>();

        private int m_nMode;
        /// <summary>
        /// Set by a fill worker when the cap stops it, reset at the start of each Add call, and
        /// read by the completion handler to show the message.
        /// </summary>
        private bool m_bMaxReached = false;
        private Object m_WatcherLock = new Object();
        /// <summary>
        /// Parent folders collected while filling, compared by their ToString text; EnableWatchers
        /// builds one watcher per entry.
        /// </summary>
        List<Peru.Uri> m_aWatchedDirectories = new List<Peru.Uri>();
        private object _FileListLock = new Object();
        /// <summary>
        /// URIs selected when a batch started; watcher handlers treat these specially until
        /// FinalizeBatchProcessing clears the list.
        /// </summary>
        private List<Peru.Uri> m_SelectedUrisBeforeBatch = new List<Peru.Uri>();
        /// <summary>
        /// A fill stops as soon as the list already holds this many items, e.g. with 1000 items
        /// present the next URI is not added.
        /// </summary>
        private int m_nPicturesMax = 1000;
        static Peru.StringComparer numericBasedStringComparer;
        /// <summary>
        /// 0 appends new items at the end; any other value makes getIndex insert them in comparer
        /// order. The constructor loads it from a stored setting with 1 as default.
        /// </summary>
        private int m_nSortDirection;
        /// <summary>
        /// Holds the watchers that could be created; an empty list is the signal the watcher event
        /// handlers use to ignore events.
        /// </summary>
        List<FileSystemWatcher> m_aWatchers = new List<System.IO.FileSystemWatcher>();

        /// <summary>
        /// Argument of FillFileListThreadEx; m_bSelectFirstUri marks the first URI as selected when
        /// that URI is actually inserted.
        /// </summary>
        struct FileListThreadingInfo
        {
            public bool m_bSelectFirstUri;
            public Peru.Uri[] m_Uris;
        }
        /// <summary>
        /// Argument of FolderFillFileListThread: the native folder path and whether subfolders are
        /// walked.
        /// </summary>
        struct startParams
        {
            public string folder;
            public bool allowedAddSubfolder;
        }

        public FileListBox(ListBox listBox)
        {
            m_ListBox = listBox;
            m_ListBox.PreviewMouseWheel += new MouseWheelEventHandler(m_ListBox_PreviewMouseWheel);
            // Binding the ObservableCollection makes every insert and remove visible in the
            // ListBox without further calls.
            m_ListBox.ItemsSource = listBoxItems;
            m_nSortDirection = MainWindow.Instance.LoadInt(Globals.REG_SORTDIRECTION, 1);
            listBoxItems.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(listBoxItems_CollectionChanged);
            // Passing true registers for Selected and Unselected even when the ListBox has already
            // marked them handled, so every container selection change reaches
            // PreviewItem.Selected.
            m_ListBox.AddHandler(System.Windows.Controls.ListBoxItem.SelectedEvent, new System.Windows.RoutedEventHandler(this.ListBoxItemSelected), true);
            m_ListBox.AddHandler(System.Windows.Controls.ListBoxItem.UnselectedEvent, new System.Windows.RoutedEventHandler(this.ListBoxItemUnSelected), true);
            // Every constructor call replaces the static comparer shared by all instances.
            try
            {
                // The static field keeps the comparer, and the finalizer disposes it.
                numericBasedStringComparer = Peru.StringComparer.CreateStringComparer(3);
            }
            catch(Exception e)
            {
                // With no comparer, NumericBasedStringComparer returns 0 for every pair, which
                // makes getIndex append each new item after the last one.
                numericBasedStringComparer = null;
                log.Exception(e);
            }
        }
        ~FileListBox()
        {
            // The comparer may be null when its creation failed in the constructor.
            if(numericBasedStringComparer != null)
                numericBasedStringComparer.Dispose();
        }

        private void listBoxItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if(CollectionChanged != null)
                CollectionChanged(sender, e);
        }

        /// <summary>
        /// Unsubscribes and stops each watcher, then replaces the list with an empty one, which
        /// makes the event handlers return early. Callers such as EnableWatchers and ClearFileList
        /// already hold m_WatcherLock; the lock is re-entrant for the same thread, so the nested
        /// lock does not block.
        /// </summary>
        public void DisableWatchers()
        {
            lock (m_WatcherLock)
            {
                for (int i = 0; i < this.m_aWatchers.Count; i++)
                {
                    FileSystemWatcher watcher = this.m_aWatchers[i];
                    m_aWatchers[i] = null;

                    watcher.Renamed -= new RenamedEventHandler(onFileRenamed);
                    watcher.Deleted -= new FileSystemEventHandler(onFileDeleted);
                    watcher.Changed -= new FileSystemEventHandler(onFileChanged);
                    watcher.EnableRaisingEvents = false;
                }
                this.m_aWatchers = new List<FileSystemWatcher>();
            }
        }
        public void EnableWatchers()
        {
            lock (m_WatcherLock)
            {
                // Equal counts are taken to mean the watchers are current, e.g. 3 folders and 3
                // watchers skip the rebuild; a folder whose watcher could not be created keeps the
                // counts unequal, so each later call rebuilds all of them.
                if (m_aWatchers.Count == this.m_aWatchedDirectories.Count)
                    return;
                
                this.DisableWatchers();

                for (int i = 0; i < m_aWatchedDirectories.Count; i++)
                {
                    FileSystemWatcher watcher = null;
                    try
                    {
                        // FileSystemWatcher throws when the directory does not exist; the catch
                        // logs it and that folder simply gets no watcher.
                        watcher = new FileSystemWatcher(Peru.Pathes.UriToNativePath(m_aWatchedDirectories[i]));
                        if (watcher != null)
                        {
                            // Subfolders are not watched through their parent; a recursive folder
                            // fill records each subfolder, so each gets its own watcher.
                            watcher.IncludeSubdirectories = false;
                            watcher.EnableRaisingEvents = true;

                            // No Created handler is attached; new files reach the list through
                            // HandleFileCreated or through a rename whose old URI is not listed.
                            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                            watcher.Renamed += new RenamedEventHandler(onFileRenamed);
                            watcher.Deleted += new FileSystemEventHandler(onFileDeleted);
                            watcher.Changed += new FileSystemEventHandler(onFileChanged);
                            m_aWatchers.Add(watcher);
                        }
                    }
                    catch(Exception e)
                    {
                        log.Exception(e);
                        watcher = null;
                    }
                }
            }
        }
        /// <summary>
        /// Only records the folder; no watcher exists for it until EnableWatchers runs, which
        /// happens after a fill completes without error.
        /// </summary>
        private void CheckAndAddFolderToWatchers(Peru.Uri newFolder)
        {
            lock (m_WatcherLock)
            {
                bool bFound = false;

                foreach (Peru.Uri folder in m_aWatchedDirectories)
                {
                    // Folders are duplicates when their ToString text is equal.
                    if (folder.ToString().CompareTo(newFolder.ToString()) == 0)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    m_aWatchedDirectories.Add(newFolder);
                }
            }
        }

        /// <summary>
        /// Mode 0 uses the vertical wrap style, where the mouse wheel scrolls sideways; any other
        /// mode uses the horizontal wrap style.
        /// </summary>
        public void ChangeVisualMode(int nMode)
        {
            m_nMode = nMode;
            lock (m_ListBoxItemsLock)
            {
                if(nMode == 0)
                {
                    m_ListBox.Style = (Style)MainWindow.Instance.loadResource("ListBoxVerticalWrapStyle");
                }
                else
                {
                    m_ListBox.Style = (Style)MainWindow.Instance.loadResource("ListBoxHorizontalWrapStyle");
                }
            }
         }

        private void m_ListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only mode 0 remaps the wheel; other modes keep the ListBox's default scrolling.
            if (m_nMode != 0)
                return;

            ListBox listBox = sender as ListBox;
            ScrollViewer scroller = this.GetDescendantByType(listBox, typeof(ScrollViewer)) as ScrollViewer;
            // A positive delta (wheel turned away from the user) scrolls one line left, a negative
            // one one line right.
            if (e.Delta > 0)
                scroller.LineLeft();
            else
                scroller.LineRight();
            // Marking the event handled keeps the ScrollViewer from also scrolling vertically.
            e.Handled = true;
        }

        /// <summary>
        /// Depth-first search that returns the first element whose runtime type equals type
        /// exactly, so derived types do not match; null when none is found.
        /// </summary>
        public Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
                return null;
            if (element.GetType() == type)
                return element;
            Visual descendant = null;
            // Applying the template first makes template parts such as a ScrollViewer exist as
            // visual children before the walk.
            if (element is FrameworkElement)
                (element as FrameworkElement).ApplyTemplate();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                descendant = GetDescendantByType(visual, type);
                if (descendant != null)
                    break;
            }
            return descendant;
        }

        /// <summary>
        /// Asks each listed item to recompute its size.
        /// </summary>
        public void HandleUpdateItemSizes()
        {
            lock (m_ListBoxItemsLock)
            {
                foreach (PreviewItem item in this.m_ListBox.Items)
                {
                    item.RefreshSize();
                }
            }
        }

        /// <summary>
        /// Carries PreviewItem.Selected into ListBox.SelectedItems, the opposite direction of
        /// ListBoxItemSelected and ListBoxItemUnSelected.
        /// </summary>
        private void previewItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Selected"))
            {
                PreviewItem item = sender as PreviewItem;
                lock (m_ListBoxItemsLock)
                {
                    if (item.Selected)
                    {
                        // Adding to SelectedItems raises Selected on the container, which sets
                        // Selected to true again; if that raises PropertyChanged, this check finds
                        // the item already present and ends the round trip.
                        if (!m_ListBox.SelectedItems.Contains(item))
                        {
                            m_ListBox.SelectedItems.Add(item);
                            CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                        }
                    }
                    else
                    {
                        // Remove is called, and Reset raised, even when the item was not in
                        // SelectedItems.
                        m_ListBox.SelectedItems.Remove(item);
                        CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                    }
                }
            }
        }

        private void ListBoxItemSelected(object sender, RoutedEventArgs e)
        {         
            // OriginalSource is the ListBoxItem container; its Content is the PreviewItem because
            // listBoxItems is the ItemsSource.
            ListBoxItem item = e.OriginalSource as ListBoxItem;
            if (item != null)
            {
                PreviewItem previewItem = item.Content as PreviewItem;
                if (previewItem != null)
                    previewItem.Selected = true;
            }
        }
        private void ListBoxItemUnSelected(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = e.OriginalSource as ListBoxItem;
            if (item != null)
            {
                PreviewItem previewItem = item.Content as PreviewItem;
                if (previewItem != null)
                    previewItem.Selected = false;
            }
        }

        /// <summary>
        /// Same flow as AddFiles with one URI, except that the URI is marked selected once it has
        /// been inserted.
        /// </summary>
        public void AddFileAndSelect(Peru.Uri File)
        {
            if (m_ListFillWorker != null)
            {
                // CancelAsync only requests a stop; the old worker keeps running until its next
                // CancellationPending check, and its completion handler still runs.
                m_ListFillWorker.CancelAsync();
            }
            // Reset so the cap message reflects only this run.
            this.m_bMaxReached = false;

            ((IMainWindow)MainWindow.Instance).onStartFileListBoxProgressIndicator();

            m_ListFillWorker = new Common.POBackgroundWorker(false);
            m_ListFillWorker.DoWork += new DoWorkEventHandler(FillFileListThreadEx);
            m_ListFillWorker.WorkerSupportsCancellation = true;
            FileListThreadingInfo fti = new FileListThreadingInfo();
            fti.m_bSelectFirstUri = true;
            // Only the first URI of the array is selected, so this single-element array makes the
            // given file the selected one.
            fti.m_Uris = new Peru.Uri[] { File };
            m_ListFillWorker.RunWorkerAsync(fti);
            m_ListFillWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ListFillWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Add the given files to the file list control
        /// ProgressIndicator events are fired (start, progress, finish)
        /// </summary>
        /// <param name="aFiles">list of file uris</param>
        public bool AddFiles(List<Peru.Uri> aFiles)
        {
            if (m_ListFillWorker != null)
            {
                m_ListFillWorker.CancelAsync();
            }
            this.m_bMaxReached = false;

            ((IMainWindow)MainWindow.Instance).onStartFileListBoxProgressIndicator();

            m_ListFillWorker = new Common.POBackgroundWorker(false);
            m_ListFillWorker.DoWork += new DoWorkEventHandler(FillFileListThreadEx);
            m_ListFillWorker.WorkerSupportsCancellation = true;
            FileListThreadingInfo fti = new FileListThreadingInfo();
            fti.m_bSelectFirstUri = false;
            // ToArray copies the list, so the caller may change aFiles while the worker runs.
            fti.m_Uris = aFiles.ToArray();
            m_ListFillWorker.RunWorkerAsync(fti);
            m_ListFillWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ListFillWorker_RunWorkerCompleted);
            // Returns true whenever no exception is thrown; the fill itself runs later on the
            // worker.
            return true;
        }

        /// <summary>
        /// Add folders files to the file list control
        /// ProgressIndicator events are fired (start, progress, finish)
        /// </summary>
        /// <param name="folderPath">string</param>
        /// <param name="bAllowedAddSubfolder">bool</param>
        public bool AddFolder(string folderPath, bool bAllowedAddSubfolder)
        {
            if (m_FolderListFillWorker != null)
            {
                // Only a running folder fill is cancelled; a running file-list fill continues.
                m_FolderListFillWorker.CancelAsync();
            }
            this.m_bMaxReached = false;

            ((IMainWindow)MainWindow.Instance).onStartFileListBoxProgressIndicator();

            m_FolderListFillWorker = new Common.POBackgroundWorker(false);
            m_FolderListFillWorker.DoWork += new DoWorkEventHandler(FolderFillFileListThread);
            m_FolderListFillWorker.WorkerSupportsCancellation = true;
            startParams args = new startParams();
            args.folder = folderPath;
            args.allowedAddSubfolder = bAllowedAddSubfolder;
            m_FolderListFillWorker.RunWorkerAsync(args);
            // The folder worker shares the completion handler with the file-list worker.
            m_FolderListFillWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ListFillWorker_RunWorkerCompleted);
            return true;
        }

        /// <summary>
        /// Remove all selected files from the file list control.
        /// This is necessary after an optimize process has overwritten the original file.
        /// </summary>
        public void RemoveSelectedFiles()
        {
            // The URIs are copied first because each removal changes SelectedItems while it would
            // otherwise be enumerated.
            List<Peru.Uri> aSelectedItemUris = this.GetSelectedItemUris();
            foreach (Peru.Uri item in aSelectedItemUris)
            {
                this.RemoveFileFromUri(item);
            }
        }
        /// <summary>
        /// Remove file from list control
        /// </summary>
        /// <param name="uri"></param>
        public void RemoveFileFromUri(Peru.Uri uri)
        {
            log.Info("file list - RemoveFileFromUri - uri: " + uri.ToString());
            lock (m_ListBoxItemsLock)
            {
                foreach (PreviewItem item in listBoxItems)
                {
                    // Only the first item with an equal URI is removed; the removal runs
                    // synchronously on the dispatcher, and the dictionary entry is dropped with it
                    // so the URI can be added again later.
                    if (item.uri.Equals(uri))
                    {
                        m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            fileListDictionary.Remove(item.uri);
                            listBoxItems.Remove(item);
                        }));
                        break;
                    }
                }
            }
            // show always one item
            List<Peru.Uri> aFoundItems = this.GetSelectedItemUris();
            lock (m_ListBoxItemsLock)
            {
                // E.g. removing the only selected item of three leaves two unselected items, and
                // index 0 is then selected.
                if(aFoundItems.Count < 1)
                {
                    if (listBoxItems.Count > 0)
                        this.SelectItem(0, true);
                }
            }
        }

        /// <summary>
        /// Disabling the watchers first makes pending watcher events return early instead of acting
        /// on a list that is being emptied.
        /// </summary>
        void IFileListBox.ClearFileList()
        {
            try
            {
                lock (m_WatcherLock)
                {
                    this.DisableWatchers();
                }
                lock (m_ListBoxItemsLock)
                {
                    listBoxItems.Clear();
                }
                fileListDictionary.Clear();
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }
        /// <summary>
        /// Runs for both workers, including cancelled ones: e.Cancel is never set in DoWork, so a
        /// cancelled fill ends without an error like a finished one.
        /// </summary>
        private void m_ListFillWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                int nItemCount = 0;
                lock (m_ListBoxItemsLock)
                {
                    if (m_ListBox.Items != null)
                        nItemCount = m_ListBox.Items.Count;
                }
                ((IMainWindow)MainWindow.Instance).onFileListViewFillCompleted(nItemCount);
                // Shown here rather than on the worker because the message box is modal UI.
                if (m_bMaxReached)
                    this.MaxPicturesReached();
                if (e == null)
                    return;

                if (e.Error == null)
                {
                    // Emptying m_aWatchers first keeps EnableWatchers from taking its equal-count
                    // shortcut, so the watchers are rebuilt for all recorded folders, including
                    // any added by this fill.
                    this.DisableWatchers();
                    this.EnableWatchers();
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }

        /// <summary>
        /// Raised on a watcher thread; the list lookup happens under the lock and the removal on
        /// the dispatcher.
        /// </summary>
        private void onFileDeleted(object sender, FileSystemEventArgs e)
        {
            lock (m_WatcherLock)
            {
                if (this.m_aWatchers.Count == 0)
                    return;
            }
            Peru.Uri deletedUri = Peru.Pathes.NativePathToUri(e.FullPath);

            log.Info("file list - onFileDeleted - deleted uri: " + deletedUri.ToString());
            lock (_FileListLock)
            {
                // A URI selected at the start of a batch stays listed when its file is deleted, so
                // an item whose file is replaced during the batch keeps its place.
                foreach (Peru.Uri uri in m_SelectedUrisBeforeBatch)
                {
                    if (uri.Equals(deletedUri))
                        return;
                }
            }
            PreviewItem deletedItem = null;
            lock (m_ListBoxItemsLock)
            {
                foreach (PreviewItem item in this.listBoxItems)
                {
                    if (item.uri.Equals(deletedUri))
                    {
                        deletedItem = item;
                        break;
                    }
                }
            }
            if (deletedItem != null)
            {
                m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    fileListDictionary.Remove(deletedItem.uri);
                    listBoxItems.Remove(deletedItem);
                }));
            }
        }

        /// <summary>
        /// Reached from HandleFileCreated and from renames whose old URI is not listed; like the
        /// watcher handlers, it does nothing while no watchers exist.
        /// </summary>
        private void handleOnFileCreated(Peru.Uri newUri)
        {
            lock (m_WatcherLock)
            {
                if (this.m_aWatchers.Count == 0)
                    return;
            }
            log.Info("file list - handleOnFileCreated - created uri: " + newUri.ToString());

            bool bBatchInfo = false;

            lock (_FileListLock)
            {
                foreach (Peru.Uri uri in m_SelectedUrisBeforeBatch)
                {
                    if (uri.Equals(newUri))
                    {
                        bBatchInfo = true;
                        break;
                    }
                }
            }

            // batch info image was changed, reload it.
            if (bBatchInfo)
            {
                lock (m_ListBoxItemsLock)
                {
                    foreach (PreviewItem item in this.listBoxItems)
                    {
                        if (item.uri.Equals(newUri))
                        {
                            item.ReloadThumbnail();
                            item.RefreshSize();
                            break;
                        }
                    }
                }
                return;
            }

            // add optimized image if necessary
            if (MainWindow.Instance.GuessCanHandleFile(newUri))
            {
                try
                {
                    Peru.Uri parentDirectory = Peru.Pathes.NativePathToUri(Peru.Pathes.GetParentFolder(newUri));
                    bool bAlreadyWatched = false;
                    lock (m_WatcherLock)
                    {
                        foreach (Peru.Uri dir in m_aWatchedDirectories)
                        {
                            if (dir.ToString().CompareTo(parentDirectory.ToString()) == 0)
                            {
                                bAlreadyWatched = true;
                                break;
                            }
                        }
                    }
                    if (bAlreadyWatched)
                    {
                        PreviewItem newItem = new PreviewItem(newUri);
                        lock (m_ListBoxItemsLock)
                        {
                            // Index is taken before the dispatcher call, so another insert in
                            // between can make it stale; it is only stored in the dictionary.
                            newItem.Index = listBoxItems.Count();
                        }
                        newItem.PropertyChanged += new PropertyChangedEventHandler(previewItem_PropertyChanged);
                        m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            lock (m_ListBoxItemsLock)
                            {
                                int nIndex = this.getIndex(newItem);
                                // A URI already listed is logged and not inserted a second time.
                                if (!this.fileListDictionary.ContainsKey(newItem.uri))
                                {
                                    fileListDictionary.Add(newItem.uri, newItem.Index);
                                    listBoxItems.Insert(nIndex, newItem);
                                }
                                else
                                {
                                    log.Info("handleOnFileCreated - existing uri: " + newItem.uri.ToString());
                                }
                            }

                            bool bItemSelected = false;
                            lock (m_ListBoxItemsLock)
                            {
                                foreach (PreviewItem item in listBoxItems)
                                {
                                    if (item.Selected)
                                    {
                                        bItemSelected = true;
                                        break;
                                    }
                                }
                            }
                            // When nothing is selected and this insert left exactly one item, that
                            // item becomes selected; with more items the selection stays empty.
                            if (bItemSelected == false)
                            {
                                lock (m_ListBoxItemsLock)
                                {
                                    if (m_ListBox.Items.Count == 1)
                                        this.SelectItem(0, true);
                                }
                            }
                        }));
                    }
                }
                catch (Exception e)
                {
                    log.Exception(e);
                }
            }
        }

        /// <summary>
        /// Public entry for callers that learn of new files themselves; null is ignored.
        /// </summary>
        public void HandleFileCreated(Peru.Uri createdUri)
        {
            if (createdUri == null)
                return;

            log.Info("file list - HandleFileCreated uri: " + createdUri.ToString());
            this.handleOnFileCreated(createdUri);
        }
        /// <summary>
        /// Unlike the watcher path, a direct call works while watchers are disabled. Only the
        /// thumbnail is reloaded, not the size, and only for the first matching item.
        /// </summary>
        public void HandleFileChanged(Peru.Uri changedUri)
        {
            if (changedUri == null)
                return;

            log.Info("file list - HandleFileChanged uri: " + changedUri.ToString());
            if (MainWindow.Instance.GuessCanHandleFile(changedUri))
            {
                lock (m_ListBoxItemsLock)
                {
                    foreach (PreviewItem item in this.listBoxItems)
                    {
                        if (item.uri.Equals(changedUri))
                        {
                            item.ReloadThumbnail();
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A listed file keeps its position and PreviewItem; only its URI is replaced, so it is not
        /// re-sorted under its new name, and no type check is made for the new name.
        /// </summary>
        public void HandleFileRenamed(Peru.Uri oldUri, Peru.Uri newUri)
        {
            if (oldUri == null || newUri == null)
                return;

            lock (m_WatcherLock)
            {
                if (this.m_aWatchers.Count == 0)
                    return;
            }
            log.Info("file list -  HandleFileRenamed old: " + oldUri.ToString());
            log.Info("file list -  HandleFileRenamed new: " + newUri.ToString());

            bool bFound = false;
            lock (m_ListBoxItemsLock)
            {
                foreach (PreviewItem item in listBoxItems)
                {
                    if (item.uri.Equals(oldUri))
                    {
                        // Invoke is synchronous, so bFound is set before it is checked below.
                        m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // The dictionary key is moved from the old uri to the new one.
                            int nOldIndex;
                            if (fileListDictionary.TryGetValue(item.uri, out nOldIndex))
                            {
                                fileListDictionary.Remove(item.uri);
                                fileListDictionary[newUri] = nOldIndex;
                            }
                            item.uri = newUri;
                            bFound = true;
                        }));
                        break;
                    }
                }
            }
            // E.g. a file written under another name and then renamed to its final name is not
            // listed under the old URI, so it is handled as a newly created file.
            if (!bFound)
                this.handleOnFileCreated(newUri);
        }
        /// <summary>
        /// The watcher-count check happens inside HandleFileRenamed.
        /// </summary>
        private void onFileRenamed(object sender, RenamedEventArgs e)
        {
            string strPath = e.FullPath;
            Peru.Uri oldUri = Peru.Pathes.NativePathToUri(e.OldFullPath);
            Peru.Uri newUri = Peru.Pathes.NativePathToUri(strPath);
            this.HandleFileRenamed(oldUri, newUri);
        }
        private void onFileChanged(object sender, FileSystemEventArgs e)
        {
            lock (m_WatcherLock)
            {
                if (this.m_aWatchers.Count == 0)
                    return;
            }

            Peru.Uri changedUri = Peru.Pathes.NativePathToUri(e.FullPath);
            this.HandleFileChanged(changedUri);
        }

        /// <summary>
        /// Linear scan over the displayed items; -1 when the URI is not listed.
        /// </summary>
        public int GetItemIndex(Peru.Uri file)
        {
            lock (m_ListBoxItemsLock)
            {
                for (int i = 0; i < m_ListBox.Items.Count; i++)
                {
                    PreviewItem item = (PreviewItem)m_ListBox.Items[i];
                    if (item.uri.Equals(file))
                        return i;
                }
            }
            return -1;
        }
        public void SelectItems(List<Peru.Uri> items)
        {
            lock (m_ListBoxItemsLock)
            {
                foreach (PreviewItem item in m_ListBox.Items)
                {
                    // Every item is set, so URIs not in the list are unselected; each change
                    // reaches the ListBox through previewItem_PropertyChanged.
                    item.Selected = items.Contains(item.uri);
                }
            }
        }

        public void SelectItem(int nIndex, bool bEnsureItemVisible)
        {
            lock (m_ListBoxItemsLock)
            {
                // Setting SelectedIndex to its current value is not a change, so it is cleared
                // first to make the assignment take effect again.
                if (m_ListBox.SelectedIndex == nIndex && nIndex >= 0)
                    m_ListBox.SelectedIndex = -1;

                m_ListBox.SelectedIndex = nIndex;

                if (m_ListBox.SelectedItem != null)
                {
                    PreviewItem selectedItem = m_ListBox.SelectedItem as PreviewItem;
                    if (selectedItem != null)
                        selectedItem.Selected = true;
                }
            }

            // The scroll runs through the dispatcher; called on the UI thread, Invoke runs it
            // directly.
            m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                lock (m_ListBoxItemsLock)
                {
                    m_ListBox.ScrollIntoView(m_ListBox.SelectedItem);
                }
            }));
        }
        /// <summary>
        /// Returns a new list in the order of SelectedItems, so callers may change it freely.
        /// </summary>
        public List<Peru.Uri> GetSelectedItemUris()
        {
            List<Peru.Uri> aFilelist = new List<Peru.Uri>();

            lock (m_ListBoxItemsLock)
            {
                foreach (PreviewItem item in m_ListBox.SelectedItems)
                {
                    aFilelist.Add(item.uri);
                }
            }
            return aFilelist;
        }
        public List<BitmapSource> GetSelectedItemImages()
        {
            List<BitmapSource> aImagelist = new List<BitmapSource>();
            lock (m_ListBoxItemsLock)
            {
                // Items without an image are skipped, so the result can be shorter than
                // GetSelectedCount.
                foreach (PreviewItem itembrowserItem in m_ListBox.SelectedItems)
                {
                    if (itembrowserItem != null && itembrowserItem.imageObject != null)
                    {
                        aImagelist.Add(itembrowserItem.imageObject);
                    }
                }
            }
            return aImagelist;
        }
        public int GetSelectedCount()
        {
            int nValue = 0;
            lock (m_ListBoxItemsLock)
            {
                nValue = m_ListBox.SelectedItems.Count;
            }
            return nValue;
        }
        public int GetItemCount()
        {
            int nValue = 0;
            lock (m_ListBoxItemsLock)
            {
                nValue = m_ListBox.Items.Count;
            }
            return nValue;
        }

        /// <summary>
        /// Each item switched to selected raises its own Reset through previewItem_PropertyChanged.
        /// </summary>
        public void SelectAllItems()
        {
            lock (m_ListBoxItemsLock)
            {
                foreach (PreviewItem item in m_ListBox.Items)
                {
                    item.Selected = true;
                }
            }
        }
        public void UnSelectAllItems()
        {
            lock (m_ListBoxItemsLock)
            {
                foreach (PreviewItem item in m_ListBox.Items)
                {
                    item.Selected = false;
                }
            }
        }

        /// <summary>
        /// Returns the index just before the first selected item. When item 0 is selected, it
        /// returns 0, where the first unselected item lands once the selection is removed, or -1
        /// when nothing is unselected. It returns -1 for an empty list, or when nothing is selected.
        /// </summary>
        public int GetBestFitUnselectedItemId()
        {
            lock (m_ListBoxItemsLock)
            {
                if (m_ListBox.Items.Count == 0)
                    return -1;

                // E.g. flags [selected, selected, unselected] give 0; [selected, selected] give -1
                // because no unselected item exists.
                if (((PreviewItem)m_ListBox.Items[0]).Selected == true)
                    return this.GetFirstUnselectedItemId() < 0 ? -1 : 0;

                for (int j = 1; j < m_ListBox.Items.Count; j++)
                {
                    // E.g. flags [no, no, yes, yes] stop at j = 2 and return 1.
                    if (((PreviewItem)m_ListBox.Items[j]).Selected == true)
                        return (j - 1);
                }
            }

            return -1;
        }
        public int GetFirstUnselectedItemId()
        {
            lock (m_ListBoxItemsLock)
            {
                // E.g. flags [selected, unselected, unselected] return 1; -1 when every item is
                // selected or the list is empty.
                for (int j = 0; j < m_ListBox.Items.Count; j++)
                {
                    if (((PreviewItem)m_ListBox.Items[j]).Selected == false)
                        return j;
                }
            }
            return -1;
        }

        public int GetActualItemIndex()
        {
            int nIndex = 0;
            lock (m_ListBoxItemsLock)
            {
                // -1 when nothing is selected.
                nIndex = m_ListBox.SelectedIndex;
            }
            return nIndex;
        }

        /// <summary>
        /// Save selected items at start of the batch process
        /// </summary>
        public void PrepareBatchProcessing()
        {
            lock (_FileListLock)
            {
                // The snapshot is taken under _FileListLock so watcher handlers see either the old
                // or the new list.
                m_SelectedUrisBeforeBatch = this.GetSelectedItemUris();
            }
        }
        /// <summary>
        /// Clear selected items at end of the batch process
        /// </summary>
        public void FinalizeBatchProcessing()
        {
            lock (_FileListLock)
            {
                m_SelectedUrisBeforeBatch.Clear();
            }
        }

        /// <summary>
        /// Only requests cancellation; each worker stops at its next check, and the completion
        /// handler still runs afterwards.
        /// </summary>
        public void BreakLoading()
        {
            if (m_ListFillWorker != null)
                m_ListFillWorker.CancelAsync();

            if (m_FolderListFillWorker != null)
                m_FolderListFillWorker.CancelAsync();
        }

        /// <summary>
        /// Per URI: check the cap, record the parent folder, build the item, then insert it on the
        /// dispatcher. Exceptions for one URI are logged and the loop goes on with the next.
        /// </summary>
        private void FillFileListThreadEx(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;

            FileListThreadingInfo fti = (FileListThreadingInfo)e.Argument;

            for (int i = 0; i < fti.m_Uris.Count(); ++i)
            {
                int nItemCount = 0;
                lock (m_ListBoxItemsLock)
                {
                    nItemCount = listBoxItems.Count;
                }
                // The count includes items inserted by any fill, so a concurrent folder fill also
                // uses up the cap.
                if (nItemCount >= this.m_nPicturesMax)
                {
                    this.m_bMaxReached = true;
                    bw.CancelAsync();
                    return;
                }

                try
                {
                    Peru.Uri parentDirectory = Peru.Pathes.NativePathToUri(Peru.Pathes.GetParentFolder(fti.m_Uris[i]));
                    this.CheckAndAddFolderToWatchers(parentDirectory);

                    PreviewItem item = new PreviewItem(fti.m_Uris[i]);
                    lock (m_ListBoxItemsLock)
                    {
                        item.Index = listBoxItems.Count();
                    }

                    // Checked again inside the dispatcher call because cancellation can be
                    // requested while the call waits its turn.
                    if (bw.CancellationPending)
                        break;

                    // Invoke is synchronous, so the captured loop variable i still holds this
                    // iteration's value when the lambda runs.
                    m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (bw.CancellationPending)
                            return;

                        item.PropertyChanged += new PropertyChangedEventHandler(previewItem_PropertyChanged);
                        int nIndex = this.getIndex(item);
                        if (this.fileListDictionary.ContainsKey(item.uri) == false)
                        { 
                            this.fileListDictionary.Add(item.uri, item.Index);
                            lock (m_ListBoxItemsLock)
                            {
                                listBoxItems.Insert(nIndex, item);
                            }

                            // Only the array's first URI can be selected, and only when it was not
                            // a duplicate.
                            if (i == 0)
                            {
                                if (fti.m_bSelectFirstUri)
                                    item.Selected = true;
                            }
                        }
                        else
                        {
                            log.Info("HandleFileRenamed - existing uri: " + item.uri.ToString());
                        }
                        int nCnt = 0;
                        lock (m_ListBoxItemsLock)
                        {
                            nCnt = m_ListBox.Items.Count;
                        }
                        // A list that holds exactly one item after this step gets it selected,
                        // including when a duplicate was rejected and that item was already there.
                        if (nCnt == 1)
                            this.SelectItem(0, true);
                    }));
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
            }
        }

        private void FolderFillFileListThread(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;

            // Unpacks the arguments and starts the recursive walk with this worker.
            startParams args = (startParams)e.Argument;
            string folderPath = args.folder;
            bool allowedAddSubfolder = args.allowedAddSubfolder;
            
            AddFilesFromFolder(bw, folderPath, allowedAddSubfolder);
        }
        /// <summary>
        /// Depth-first walk: files that pass the checks are inserted in enumeration order, and
        /// subfolders are recursed into where the cursor meets them.
        /// </summary>
        private void AddFilesFromFolder(BackgroundWorker w, string folderPath, bool allowedAddSubfolder)
        {
            int nItemCount = 0;
            lock (m_ListBoxItemsLock)
            {
                nItemCount = listBoxItems.Count;
            }
            // The cap is checked at entry and again before each cursor step.
            if (nItemCount >= this.m_nPicturesMax)
            {
                this.m_bMaxReached = true;
                w.CancelAsync();
                return;
            }

            Peru.Uri parent = Peru.Pathes.NativePathToUri(folderPath);

            // A null or empty path or a missing folder ends this level silently.
            if (folderPath == null || folderPath.Length == 0 || !Peru.System.FolderExists(parent))
                return;

            // The using block disposes the cursor on every return path, including returns from
            // deep inside the loop.
            using (Peru.FileObjectCursor aCursor = Peru.FileSystemManager.CreateVirtualFolderContentsCursor(parent))
            {
                if (aCursor == null)
                    return;

                // Recorded only after the cursor opened, so a folder that cannot be enumerated
                // gets no watcher.
                this.CheckAndAddFolderToWatchers(parent);

                try
                {
                    while (aCursor.Next())
                    {
                        lock (m_ListBoxItemsLock)
                        {
                            nItemCount = listBoxItems.Count;
                        }
                        if (nItemCount >= this.m_nPicturesMax)
                        {
                            this.m_bMaxReached = true;
                            w.CancelAsync();
                            return;
                        }

                        if (aCursor.IsFile())
                        {
                            Peru.Uri fileUri = aCursor.GetURI();

                            log.Info("AddFilesFromFolder - add file uri: " + fileUri.ToString());
                            // Only file-scheme URIs are listed; other schemes are skipped.
                            if (Photooptimizer.classes.utils.common.uriHasScheme(fileUri, "file"))
                            {
                                if (MainWindow.Instance.GuessCanHandleFile(fileUri))
                                {
                                    PreviewItem item = new PreviewItem(fileUri);
                                    lock (m_ListBoxItemsLock)
                                    {
                                        item.Index = listBoxItems.Count();
                                    }
                                    // A return here ends only this folder level; a calling level
                                    // continues its loop and stops at its next image file, where
                                    // the same check runs.
                                    if (w.CancellationPending)
                                    {
                                        return;
                                    }
                                    m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        if (w.CancellationPending)
                                            return;

                                        item.PropertyChanged += new PropertyChangedEventHandler(previewItem_PropertyChanged);
                                        int nIndex = this.getIndex(item);
                                        if (this.fileListDictionary.ContainsKey(item.uri) == false)
                                        {
                                            this.fileListDictionary.Add(item.uri, item.Index);
                                            lock (m_ListBoxItemsLock)
                                            {
                                                listBoxItems.Insert(nIndex, item);
                                            }
                                        }
                                        else
                                        {
                                            log.Info("AddFilesFromFolder - existing uri: " + item.uri.ToString());
                                        }
                                        int nCnt = 0;
                                        lock (m_ListBoxItemsLock)
                                        {
                                            nCnt = m_ListBox.Items.Count;
                                        }
                                        if (nCnt == 1)
                                            this.SelectItem(0, true);
                                    }));
                                }
                            }
                        }

                        // Subfolders are walked only when allowedAddSubfolder is true, and only
                        // for file-scheme URIs.
                        if ((aCursor.IsFolder() & (allowedAddSubfolder == true)))
                        {
                            Peru.Uri folderUri = aCursor.GetURI();

                            log.Info("AddFilesFromFolder - recurse folder uri: " + folderUri.ToString());
                            if (Photooptimizer.classes.utils.common.uriHasScheme(folderUri, "file"))
                                this.AddFilesFromFolder(w, Peru.Pathes.UriToNativePath(folderUri), allowedAddSubfolder);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Exception(e);
                }
            }
        }

        /// <summary>
        /// Compares the full URI text with the shared comparer; 0 when either URI or the comparer
        /// is null, which getIndex treats as equal and so places the new item after the compared
        /// one.
        /// </summary>
        private static int NumericBasedStringComparer(Peru.Uri uri1, Peru.Uri uri2)
        {
            if (uri1 == null || uri2 == null || numericBasedStringComparer == null)
                return 0;

            string s1 = uri1.ToString();
            string s2 = uri2.ToString();
            return numericBasedStringComparer.CompareStrings(s1, s2);
        }

        /// <summary>
        /// Picks the insert position for item, assuming listBoxItems is already in comparer order.
        /// Returns Count with sort direction 0 and 0 for an empty list.
        /// </summary>
        private int getIndex(PreviewItem item)
        {
            lock (m_ListBoxItemsLock)
            {
                if (this.m_nSortDirection == 0)
                    return listBoxItems.Count;

                if (listBoxItems.Count == 0)
                    return 0;

                int nIndex = -1;
                Boolean bFound = false;
                // Cursor.
                int nBottom = 0;
                int nTop = listBoxItems.Count - 1;
                int nMiddle = listBoxItems.Count - 1;
                Peru.Uri uri = item.uri;

                // Up to 10 items go straight to the linear scan over the whole list. Larger lists
                // narrow the range from the top down until it holds at most about 20 items.
                if (listBoxItems.Count > 10)
                {
                    do
                    {
                        // The first comparison is with the last item, so a URI that sorts after
                        // everything is found at once: nBottom and nMiddle both become Count - 1,
                        // the gap is 0, and the scan below returns Count.
                        int nCompare = NumericBasedStringComparer(listBoxItems[nMiddle].uri, uri);
                        if (nCompare < 0)
                        {
                            // The range moves up: its lower bound becomes the compared item and
                            // the probe restarts halfway below nTop.
                            nBottom = nMiddle;
                            nMiddle = nTop;
                            int nDiff = (nMiddle - nBottom) / 2;
                            if (nDiff <= 10)
                                break;
                            else
                                nMiddle -= nDiff;
                        }
                        if (nCompare > 0)
                        {
                            // E.g. 30 items where the new URI sorts before item 5: item 29 is
                            // greater, so the probe moves 14 down to 15; item 15 is greater and
                            // the gap (15 - 0) / 2 = 7 is at most 10, so the loop stops and the
                            // scan below returns 5.
                            nTop = nMiddle;
                            int nDiff = (nMiddle - nBottom) / 2;
                            if (nDiff <= 10)
                                break;
                            else
                                nMiddle -= nDiff;
                        }
                        if (nCompare == 0)
                        {
                            // An equal URI puts the new item directly after the matching one.
                            nIndex = ++nMiddle;
                            bFound = true;
                            break;
                        }
                    } while (bFound == false);
                }
                if (nIndex < 0)
                {
                    // Returns the first position in nBottom..nMiddle whose URI sorts after the new
                    // one; equal URIs are passed over, so the new item lands after them.
                    for (int i = nBottom; i <= nMiddle; i++)
                    {
                        if (NumericBasedStringComparer(listBoxItems[i].uri, item.uri) > 0)
                        {
                            nIndex = i;
                            break;
                        }
                    }
                }
                if (nIndex < 0)
                {
                    // No greater item in the range means the item goes just past nMiddle, e.g.
                    // Count when the range ends at the last item.
                    return ++nMiddle;
                }
                return nIndex;
            }
        }
        /// <summary>
        /// Shows a modal message box with the cap; %MAXPICTURES% in the returned text is replaced
        /// by m_nPicturesMax, e.g. 1000.
        /// </summary>
        private void MaxPicturesReached()
        {
            string strMsg = Lang.@_("Photooptimizer.FileList.MaxPicture.Message", "The maximum number of %MAXPICTURES% images has been reached.");
            strMsg = strMsg.Replace("%MAXPICTURES%", m_nPicturesMax.ToString());
            POMessagebox box = new POMessagebox(Lang.@_("Photooptimizer.ToolbarEditor.ReachMaxCount.Title", "Maximum reached"), strMsg, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK, Globals.HelpIDMaxImages);
            box.HandleShowModal();
        }
    }
}

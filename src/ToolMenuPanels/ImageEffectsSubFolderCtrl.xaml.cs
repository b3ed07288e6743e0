/*
 * Shows one folder of effect files as a title that opens and closes a list of preview thumbnails,
 * one per effect. Paths begin in the pending list m_InputFiles, and opening the panel hands a copy
 * of them to a background worker. The worker applies each effect to the current picture and adds a
 * ListBox item on the UI thread. The file and folder handlers return false for paths outside this
 * folder; otherwise they update the built items or the pending paths under m_ListsLock.
 * SetImageUri should come before ShowItemsPanel, because the worker reads the picture stored at
 * start.
 */
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Photooptimizer.Controls;
using Photooptimizer.classes;
using Photooptimizer.classes.utils;
using Photooptimizer.Interop.classes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MouseWheelEventArgs = System.Windows.Input.MouseWheelEventArgs;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using UserControl = System.Windows.Controls.UserControl;

namespace Photooptimizer.ToolMenuPanels
{
	public partial class ImageEffectsSubFolderCtrl : UserControl
	{
		/// <summary>
		/// Snapshot handed to the worker as its argument: Items is the live bound collection, while
		/// InputFiles is a separate copy of the pending paths.
		/// </summary>
		private class ImageResolverBackgroundWorkerInput
		{
			public string PreselectedItem { get; set; }

			public Peru.Uri PictureURI { get; set; }

			public ObservableCollection<ImageEffectListBoxItem> Items { get; set; }

			public List<string> InputFiles { get; set; }
		}

		private readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Normalized root folder that IsActualFolder and IsExactFolder compare against;
		/// HandleRenameFolder replaces it when the root itself is renamed.
		/// </summary>
		private string m_sFullPath = "";
		private string m_sDirName = "";
		/// <summary>
		/// Bound to EffectItemsListBox; items are added and removed only inside Dispatcher.Invoke
		/// calls, always while holding m_ListsLock.
		/// </summary>
		private readonly ObservableCollection<ImageEffectListBoxItem> m_aItems = new ObservableCollection<ImageEffectListBoxItem>();

		private IImageEffectsParentPanel m_ParentPanel;
		private IFolderLimitsProvider m_FolderLimits;

		/// <summary>
		/// Effect paths not yet turned into list items; StartImageResolver swaps in an empty list,
		/// so each path is handed to only one worker run.
		/// </summary>
		private List<string> m_InputFiles = new List<string>();
		/// <summary>
		/// Guards both m_aItems and m_InputFiles, including counts that combine the two.
		/// </summary>
		private object m_ListsLock = new object();

		/// <summary>
		/// Chooses prefix matching (folders below the root count) or exact matching in
		/// IsActualFolder.
		/// </summary>
		private bool m_bWatchSubDirs;
		private bool m_bIsSubFolder;

		private Peru.Uri m_ActualPictureUri;

		/// <summary>
		/// Replaced on every StartImageResolver call, after a cancellation request to the previous
		/// worker.
		/// </summary>
		private POBackgroundWorker m_imageResolverBackgroundWorker;

		ILiveImageEffectsActionHandler m_LiveImageEffectsActionHandler;

		/// <summary>
		/// The list starts collapsed and empty; thumbnails are built only when ShowItemsPanel opens
		/// it.
		/// </summary>
		public ImageEffectsSubFolderCtrl(string sRootFolder, bool bWatchSubDirs, bool bIsSubFolder, List<string> aFiles, IImageEffectsParentPanel parentPanel, IFolderLimitsProvider folderLimits, ILiveImageEffectsActionHandler LiveImageEffectsActionHandler)
		{
			InitializeComponent();

			m_ParentPanel = parentPanel;
			m_FolderLimits = folderLimits;
			m_LiveImageEffectsActionHandler = LiveImageEffectsActionHandler;

			m_sFullPath = Globals.CorrectFolderName(sRootFolder);
			m_bWatchSubDirs = bWatchSubDirs;
			m_bIsSubFolder = bIsSubFolder;
			// The title is taken from the raw argument, not from the normalized m_sFullPath.
			m_sDirName = new DirectoryInfo(sRootFolder).Name;

			Title.Content = m_sDirName;

			m_InputFiles.AddRange(aFiles);

			EffectItemsListBox.Visibility = Visibility.Collapsed;
			EffectItemsListBox.ItemsSource = m_aItems;
			EffectItemsListBox.DataContext = this;

			string path = "/Resources/menu_filter_arrow_down.png";
			folderopenicon.Source = new BitmapImage(new Uri(path, UriKind.Relative));
			path = "/Resources/menu_filter_arrow_down_hover.png";
			folderopeniconhover.Source = new BitmapImage(new Uri(path, UriKind.Relative));

			path = "/Resources/menu_filter_arrow_right.png";
			folderclosedicon.Source = new BitmapImage(new Uri(path, UriKind.Relative));
			path = "/Resources/menu_filter_arrow_right_hover.png";
			folderclosediconhover.Source = new BitmapImage(new Uri(path, UriKind.Relative));
			UpdateLayout();

			// Applies the closed, mouse-away look so the control starts in the same state that
			// UserControl_MouseLeave gives a closed panel.
			BeginStoryboard((Storyboard)Resources["MouseLeaveStoryboardCloseSubPanel"]);
		}

		/// <summary>
		/// Matches only the root folder itself, regardless of m_bWatchSubDirs; null or empty input
		/// gives false.
		/// </summary>
		public bool IsExactFolder(string sFolder)
		{
			if (sFolder == null || sFolder.Length == 0)
				return false;
			sFolder = Globals.CorrectFolderName(sFolder);

			sFolder = Globals.CorrectFolderName(sFolder);
			return (sFolder.CompareTo(m_sFullPath) == 0);
		}

		/// <summary>
		/// Decides by the file's directory, so with subfolder watching an effect in a nested folder
		/// also counts as contained.
		/// </summary>
		public bool ContainsItem(string sEffectsUri)
		{
			if (sEffectsUri == null || sEffectsUri.Length == 0)
				return false;
			string sFolder = new FileInfo(sEffectsUri).Directory.FullName;
			if (sFolder == null || sFolder.Length == 0)
				return false;

			return IsActualFolder(sFolder);
		}

		#region Events Handling

		/// <summary>
		/// With m_bWatchSubDirs set, any folder whose normalized path starts with the root matches;
		/// otherwise only the root itself does.
		/// </summary>
		private bool IsActualFolder(string sFolder)
		{
			sFolder = Globals.CorrectFolderName(sFolder);


			if (m_bWatchSubDirs)
			{
				return sFolder.StartsWith(m_sFullPath);
			}
			else
			{
				return (sFolder.CompareTo(m_sFullPath) == 0);
			}
		}

		/// <summary>
		/// Returns true whenever the old file lay in this folder, even if no stored path matched.
		/// </summary>
		public bool HandleRenameFile(string sOldFile, string sNewFile)
		{
			string sOldFolder = new FileInfo(sOldFile).Directory.FullName;
			if (IsActualFolder(sOldFolder) == false)
				return false;

			lock (m_ListsLock)
			{
				// Once items are built only their paths are renamed; otherwise the pending list
				// drops the old path and always gains the new one, even if the old one was not
				// listed.
				if (m_aItems.Count > 0)
				{
					for (int nIndex = 0; nIndex < m_aItems.Count; nIndex++)
					{
						if (m_aItems[nIndex].FullPath.CompareTo(sOldFile) == 0)
						{
							m_aItems[nIndex].FullPath = sNewFile;
							break;
						}
					}
				}
				else
				{
					if (m_InputFiles.Contains(sOldFile))
						m_InputFiles.Remove(sOldFile);
					m_InputFiles.Add(sNewFile);
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true for files in this folder even when the limit drops them, e.g. limit 50 with
		/// 40 pending and 11 items gives 51 &gt; 50, so the file is ignored, while at exactly 50 it
		/// is still added.
		/// </summary>
		public bool HandleAddFile(string sFile)
		{
			string sNewFolder = new FileInfo(sFile).Directory.FullName;
			if (IsActualFolder(sNewFolder) == false)
				return false;

			bool bResolveImage = false;
			lock (m_ListsLock)
			{
				if ((m_InputFiles.Count + m_aItems.Count) > m_FolderLimits.EffectsPerFolder)
					return true;
				m_InputFiles.Add(sFile);
				// Builds a thumbnail at once only when the list was already built; otherwise the
				// path waits for the next ShowItemsPanel.
				bResolveImage = m_aItems.Count > 0;
			}
			if (bResolveImage)
				StartImageResolver("");
			return true;
		}

		/// <summary>
		/// Counts built items plus pending paths, the same total HandleAddFile checks against the
		/// limit.
		/// </summary>
		public int GetItemsCount()
		{
			lock (m_ListsLock)
			{
				return m_aItems.Count + m_InputFiles.Count;
			}
		}

		/// <summary>
		/// Only built items are searched; a path still in m_InputFiles stays there, and true is
		/// returned even when nothing matched.
		/// </summary>
		public bool HandleDeleteFile(string sFile)
		{
			string sOldFolder = new FileInfo(sFile).Directory.FullName;
			if (IsActualFolder(sOldFolder) == false)
				return false;

			// ObservableCollection bound to the ListBox must change on the UI thread; the lock is
			// taken there, so this thread never holds it while it waits for the UI thread.
			Application.Current.Dispatcher.Invoke(new Action(delegate
			{
				lock (m_ListsLock)
				{
					for (int nIndex = 0; nIndex < m_aItems.Count; nIndex++)
					{
						if (m_aItems[nIndex].FullPath.CompareTo(sFile) == 0)
						{
							m_aItems.RemoveAt(nIndex);
							m_ParentPanel?.RefreshLayout();
							break;
						}
					}
				}
			}), null);
			return true;
		}

		/// <summary>
		/// Rewrites the prefix of every affected path, e.g. old C:\A and new C:\B turn C:\A\x.cube
		/// into C:\B\x.cube; built items or pending paths are changed, not both.
		/// </summary>
		public bool HandleRenameFolder(string sOldFolder, string sNewFolder)
		{
			sOldFolder = Globals.CorrectFolderName(sOldFolder);
			sNewFolder = Globals.CorrectFolderName(sNewFolder);

			if (IsActualFolder(sOldFolder) == false)
				return false;

			lock (m_ListsLock)
			{
				if (m_aItems.Count > 0)
				{
					for (int oIndex = 0; oIndex < m_aItems.Count; oIndex++)
					{
						string oldFile = m_aItems[oIndex].FullPath;
						if (oldFile.StartsWith(sOldFolder))
						{
							oldFile = sNewFolder + oldFile.Substring(sOldFolder.Length);
							m_aItems[oIndex].FullPath = oldFile;
						}
					}
				}
				else
				{
					for (int oIndex = 0; oIndex < m_InputFiles.Count; oIndex++)
					{
						string sUri = m_InputFiles[oIndex];
						if (sUri.StartsWith(sOldFolder))
						{
							sUri = sNewFolder + sUri.Substring(sOldFolder.Length);
							m_InputFiles[oIndex] = sUri;
						}
					}
				}
			}

			// Only a rename of the root itself changes the title; Dispatcher.Invoke lets this run
			// from any thread.
			if (m_sFullPath.CompareTo(sOldFolder) == 0)
			{
				m_sFullPath = sNewFolder;
				m_sDirName = new DirectoryInfo(m_sFullPath).Name;
				Application.Current.Dispatcher.Invoke(new Action(delegate
				{
					Title.Content = m_sDirName;
				}), null);
			}

			return true;
		}

		/// <summary>
		/// The root itself needs no rescan; any other matching folder is searched recursively for
		/// files ending in .cube, in any letter case.
		/// </summary>
		public bool HandleAddFolder(string sFolder)
		{
			sFolder = Globals.CorrectFolderName(sFolder);

			if (IsActualFolder(sFolder) == false)
				return false;

			if (sFolder.CompareTo(m_sFullPath) == 0)
				return true;

			// A sub folder might be added, so the folder structure has do be revalidated.
			List<string> aFiles = null;
			List<string> aInputFiles = new List<string>();
			aFiles = Directory.GetFiles(sFolder, "*", SearchOption.AllDirectories).ToList<string>();
			for (int nFIndex = 0; nFIndex < aFiles.Count; nFIndex++)
			{
				if (aFiles[nFIndex].ToLower().EndsWith(".cube"))
					aInputFiles.Add(aFiles[nFIndex]);
			}

			lock (m_ListsLock)
			{
				if (aInputFiles.Count > 0)
					m_InputFiles.AddRange(aInputFiles);
			}

			// As in HandleAddFile, thumbnails are built now only if the list has already been
			// built.
			if (m_aItems.Count > 0)
			{
				StartImageResolver("");
			}
			return true;
		}

		public bool HandleDeleteFolder(string sFolder)
		{
			sFolder = Globals.CorrectFolderName(sFolder);

			if (IsActualFolder(sFolder) == false)
				return false;

			// The lock is taken on the UI thread, where the items change, as in HandleDeleteFile.
			Application.Current.Dispatcher.Invoke(new Action(delegate
			{
				lock (m_ListsLock)
				{
					// Folders might be deleted. So check all stored files for containing this path.
					bool bFilesfound = true;
					// Each removal breaks out and starts the scan again, because RemoveAt shifts
					// the later items; the loop ends once a full pass finds no match or the list
					// is empty.
					while (m_aItems.Count > 0 && bFilesfound)
					{
						bFilesfound = false;
						for (int nIndex = 0; nIndex < m_aItems.Count; nIndex++)
						{
							if (m_aItems[nIndex].FullPath.StartsWith(sFolder))
							{
								bFilesfound = true;
								m_aItems.RemoveAt(nIndex);
								m_ParentPanel?.RefreshLayout();
								break;
							}
						}
					}
				}
			}), null);
			return true;
		}
		#endregion Events Handling

		#region Implementation

		/// <summary>
		/// Stored only; the next StartImageResolver passes it to the worker, so already built
		/// thumbnails keep the old picture.
		/// </summary>
		public void SetImageUri(Peru.Uri imageUri)
		{
			m_ActualPictureUri = imageUri;
		}

		/// <summary>
		/// Picks one of four storyboards by visibility and mouse position; opening starts the
		/// resolver with the path to preselect, while closing clears the selection.
		/// </summary>
		public void ShowItemsPanel(bool bVisible, string sPreselectionUri)
		{
			this.EffectItemsListBox.Visibility = bVisible ? Visibility.Visible : Visibility.Collapsed;
			if (IsMouseOver)
			{
				if (bVisible)
				{
					this.BeginStoryboard((Storyboard)this.Resources["MouseEnterStoryboardOpenSubPanel"]);
					Title.Foreground = FindResource("mainmenuitemfontColorHover") as SolidColorBrush;
				}
				else
				{
					this.BeginStoryboard((Storyboard)this.Resources["MouseEnterStoryboardCloseSubPanel"]);
					Title.Foreground = FindResource("mainmenuitemfontColorHover") as SolidColorBrush;
				}
			}
			else
			{
				if (bVisible)
				{
					this.BeginStoryboard((Storyboard)this.Resources["MouseLeaveStoryboardOpenSubPanel"]);
					Title.Foreground = FindResource("mainmenuitemfontColorHover") as SolidColorBrush;
				}
				else
				{
					this.BeginStoryboard((Storyboard)this.Resources["MouseLeaveStoryboardCloseSubPanel"]);
					Title.Foreground = FindResource("mainmenuitemfontColor") as SolidColorBrush;
				}
			}
			UpdateLayout();

			if (bVisible)
			{
				StartImageResolver(sPreselectionUri);
			}
			else
			{
				Application.Current.Dispatcher.Invoke(new Action(delegate
				{
					EffectItemsListBox.SelectedItem = null;
				}), null);
			}
		}

		/// <summary>
		/// Start the background worker that determines the preview items for this base folder.
		/// </summary>
		private void StartImageResolver(string sPreselectionUri)
		{
			// The new worker starts right after this request and does not wait for the old one to
			// stop.
			if (m_imageResolverBackgroundWorker != null)
				m_imageResolverBackgroundWorker.CancelAsync();

			m_imageResolverBackgroundWorker = new POBackgroundWorker(false);
			m_imageResolverBackgroundWorker.WorkerSupportsCancellation = true;

			m_imageResolverBackgroundWorker.DoWork += new DoWorkEventHandler(MyImageResolverBackgroundWorker_DoWork);
			m_imageResolverBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MyImageResolverBackgroundWorker_RunWorkerCompleted);

			// The pending paths are copied and cleared in one locked step, so a file added
			// meanwhile lands either in this run or in the fresh list.
			ImageResolverBackgroundWorkerInput input = new ImageResolverBackgroundWorkerInput();
			input.Items = m_aItems;
			input.PictureURI = m_ActualPictureUri;
			lock (m_ListsLock)
			{
				input.PreselectedItem = sPreselectionUri;
				input.InputFiles = new List<string>();
				input.InputFiles.AddRange(m_InputFiles);
				m_InputFiles = new List<string>();
			}

			m_imageResolverBackgroundWorker.RunWorkerAsync(input);
			// The progress dialog stays up until
			// MyImageResolverBackgroundWorker_RunWorkerCompleted hides it.
			Application.Current.Dispatcher.Invoke(new Action(delegate
			{
				MainWindow.Instance.ShowDialogProgress(true, true);
			}), null);
		}

		/// <summary>
		/// Loads the current picture once, then for each pending path skips files that fail the
		/// depth check or no longer exist, applies the effect, and copies the rendered result into
		/// a thumbnail.
		/// </summary>
		private void MyImageResolverBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			var worker = (POBackgroundWorker)sender;

			var input = (ImageResolverBackgroundWorkerInput)e.Argument;
			using (PO_ImageProcessorObject imageProcessor = PoApp.Instance.POSAPP_LoadEditImageForLutEffects(input.PictureURI, 130))
			{
				int nMaxCount = m_FolderLimits.EffectsPerFolder;
				bool bBreak = false;
				lock (m_ListsLock)
				{
					// Stops before the first effect when the list already holds more than
					// EffectsPerFolder items.
					bBreak = m_aItems.Count > nMaxCount;
				}

				for (int nEffectIndex = 0; nEffectIndex < input.InputFiles.Count; nEffectIndex++)
				{
					if (bBreak)
						break;

					if (m_FolderLimits.CheckFileFolderDepth(input.InputFiles[nEffectIndex]) == false)
						continue;
					if (System.IO.File.Exists(input.InputFiles[nEffectIndex]) == false)
					{
						continue;
					}

					ImageEffectListBoxItem effectItem = new ImageEffectListBoxItem();
					effectItem.FullPath = input.InputFiles[nEffectIndex];
					using (PO_ResultInfoObject retporesult = imageProcessor.ImageEffect_Apply(input.InputFiles[nEffectIndex]))
					{
						if (retporesult != null)
						{
							if (retporesult.GetStringValueCount() > 0)
							{
								// The first string of the effect result, when present, becomes the
								// item's title.
								effectItem.SetLutTitle(retporesult.GetStringValue(0));
							}
						}
					}

					// Preview image 
					effectItem.PreviewImage = common.copyImage(new ImageProcessorBitmapSource(imageProcessor, Globals.PictureIdModified, imageProcessor.GetWidth(), imageProcessor.GetHeight()));
					// Invoke waits for the UI thread, so the bBreak set there is seen by the next
					// loop pass, and an item is skipped once the count is over the limit.
					Application.Current.Dispatcher.Invoke(new Action(delegate
					{
						lock (m_ListsLock)
						{
							bBreak = m_aItems.Count > nMaxCount;
							if (!bBreak)
							{
								m_aItems.Add(effectItem);
							}
						}
						m_ParentPanel?.RefreshLayout();
					}), null);
				}

				// After all thumbnails exist, the requested effect path, if present, becomes the
				// selected item; the lock is taken on the UI thread, as when the items are added.
				if (input.PreselectedItem != null && input.PreselectedItem.Length > 0)
				{
					Application.Current.Dispatcher.Invoke(new Action(delegate
					{
						lock (m_ListsLock)
						{
							for (int nIndex = 0; nIndex < m_aItems.Count; nIndex++)
							{
								// Exact string comparison, so the preselected path must match the
								// stored path character for character.
								if (m_aItems[nIndex].FullPath == input.PreselectedItem)
								{
									EffectItemsListBox.SelectedItem = m_aItems[nIndex];
									break;
								}
							}
						}
					}), null);
				}
				return;
			}
		}

		/// <summary>
		/// Forces a collection to release the processing objects used by the worker before hiding
		/// the progress dialog.
		/// </summary>
		private void MyImageResolverBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Application.Current.Dispatcher.Invoke(new Action(delegate
			{
				MainWindow.Instance.ShowDialogProgress(false, false);
				m_ParentPanel?.RefreshLayout();
			}), null);
		}

		/// <summary>
		/// Returns the first selected item's path, or "" when nothing is selected.
		/// </summary>
		public string GetSelectedEffectsUri()
		{
			lock (m_ListsLock)
			{
				if (EffectItemsListBox.SelectedItems.Count > 0)
				{
					ImageEffectListBoxItem item = (ImageEffectListBoxItem)EffectItemsListBox.SelectedItems[0];
					if (item != null)
						return item.FullPath;
				}
			}
			return "";
		}
		#endregion Implementation

		#region UI

		/// <summary>
		/// Marks the wheel event handled and raises a copy on the sender's parent, so the wheel
		/// scrolls the surrounding panel instead of this list.
		/// </summary>
		private void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (!e.Handled)
			{
				e.Handled = true;
				var eventArg = new MouseWheelEventArgs(
									  e.MouseDevice, e.Timestamp, e.Delta);
				eventArg.RoutedEvent = MouseWheelEvent;
				eventArg.Source = sender;
				var parent = ((Control)sender).Parent as UIElement;
				parent.RaiseEvent(eventArg);
			}
		}

		/// <summary>
		/// Keeps only the newest added item selected, then sends its path, or "" when nothing is
		/// selected, to the live effects handler.
		/// </summary>
		private void SingleEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBox list = sender as System.Windows.Controls.ListBox;
			if (e.AddedItems.Count > 0)
			{
				object oAddedItem = e.AddedItems[0];
				// Copied into an ArrayList because SelectedItems changes while items are removed.
				foreach (object aItem in new System.Collections.ArrayList(list.SelectedItems))
				{
					if (aItem != oAddedItem)
						list.SelectedItems.Remove(aItem);
				}
			}

			string sUri = "";
			if (list.SelectedItems.Count > 0)
			{
				ImageEffectListBoxItem item = (ImageEffectListBoxItem)list.SelectedItems[0];
				if (item != null)
					sUri = item.FullPath;
			}
			m_LiveImageEffectsActionHandler.UpdateImageEffectsAction(sUri, true);
			e.Handled = true;
		}

		/// <summary>
		/// The hover colour is used in both states; only the open or closed storyboard differs.
		/// </summary>
		private void UserControl_MouseEnter(object sender, MouseEventArgs e)
		{
			if (EffectItemsListBox.Visibility == Visibility.Visible)
			{
				this.BeginStoryboard((Storyboard)this.Resources["MouseEnterStoryboardOpenSubPanel"]);
				Title.Foreground = FindResource("mainmenuitemfontColorHover") as SolidColorBrush;
			}
			else
			{
				this.BeginStoryboard((Storyboard)this.Resources["MouseEnterStoryboardCloseSubPanel"]);
				Title.Foreground = FindResource("mainmenuitemfontColorHover") as SolidColorBrush;
			}
		}

		/// <summary>
		/// The normal title colour returns only when the list is closed; an open list keeps the
		/// hover colour.
		/// </summary>
		private void UserControl_MouseLeave(object sender, MouseEventArgs e)
		{
			if (EffectItemsListBox.Visibility == Visibility.Visible)
			{
				this.BeginStoryboard((Storyboard)this.Resources["MouseLeaveStoryboardOpenSubPanel"]);
				Title.Foreground = FindResource("mainmenuitemfontColorHover") as SolidColorBrush;
			}
			else
			{
				this.BeginStoryboard((Storyboard)this.Resources["MouseLeaveStoryboardCloseSubPanel"]);
				Title.Foreground = FindResource("mainmenuitemfontColor") as SolidColorBrush;
			}
		}
		#endregion UI
	}
}

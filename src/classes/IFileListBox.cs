/*
 * Operations on the list of image files, addressed by Peru Uri or by index: adding files or
 * folders, removing, selecting, counting, getting the selected items' Uris or images, switching
 * visual mode and handling file changes, creations and renames. Batch processing and the file
 * watchers each have a start and an end call. CollectionChanged uses the standard
 * NotifyCollectionChangedEventHandler delegate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media.Imaging;
using Peru;
using Uri = Peru.Uri;

namespace Photooptimizer.classes
{
	public interface IFileListBox
	{
		/// <summary>
		/// Peru.Uri here is the same type that the Uri alias names elsewhere in this interface.
		/// </summary>
		int GetItemIndex(Peru.Uri file);
		void SelectItems(List<Uri> items);
        /// <summary>
        /// bEnsureItemVisible defaults to true, so a call with only an index passes true.
        /// </summary>
        void SelectItem(int nIndex, bool bEnsureItemVisible = true);
		int GetItemCount();
		int GetSelectedCount();
		int GetActualItemIndex();
		bool AddFiles(List<Uri> aFiles);
		void AddFileAndSelect(Uri File);
		bool AddFolder(string folderPath, bool bAllowedAddSubfolder);
		void RemoveSelectedFiles();
		void RemoveFileFromUri(Uri uri);
		int GetFirstUnselectedItemId();
		int GetBestFitUnselectedItemId();
		List<Uri> GetSelectedItemUris();
		List<BitmapSource> GetSelectedItemImages();
		void ChangeVisualMode(int nMode);
    	void HandleUpdateItemSizes();
		/// <summary>
		///  die Dateiliste zur Bearbeitung vieler Dateien vor.
		/// </summary>
		void PrepareBatchProcessing();
		void FinalizeBatchProcessing();
		void SelectAllItems();
		void UnSelectAllItems();
		void BreakLoading();
		void ClearFileList();
        void DisableWatchers();
		void EnableWatchers();
		void HandleFileChanged(Uri changedUri);
		void HandleFileCreated(Uri createdUri);
		void HandleFileRenamed(Uri oldUri, Uri newUri);
		event NotifyCollectionChangedEventHandler CollectionChanged;
	}
}

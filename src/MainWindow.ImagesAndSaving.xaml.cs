/*
 * Manages the main window's current image, from loading the selected file into an image processor
 * to showing it and disposing it, and runs the save, export, upload, delete and settings flows
 * around it. The processor lives in m_ActualImageProcessor, and its URI lives in
 * m_SelectedImageUri. A selection change in the file list goes through UpdateSelectionChange. That
 * method switches between the single-image view and a multi-picture preview grid, and calls
 * reloadActualImageObjectByUri when one file is selected. Most dialog flows wrap the modal dialog
 * in HandleDarkenEffect(true) and HandleDarkenEffect(false), then refresh control states with
 * HandleUpdateEnable. Live-action calls are forwarded to the processor and return -1 when no image
 * is loaded.
 */
using Common;
using Peru;

using Photooptimizer;
using Photooptimizer.classes;
using Photooptimizer.Controls;

using Photooptimizer.Dialogs;
using Photooptimizer.export;
using Photooptimizer.export.classes;
using Photooptimizer.Interop.classes;

using Ash_Lang2.Interop;

using Common.Logging;
using Common.Logging.Interfaces;



using System;
using System.Collections.Generic;



using System.IO;

using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

using Uri = Peru.Uri;

namespace Photooptimizer
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IMainWindow, Photooptimizer.classes.IFileListInfoProvider, Photooptimizer.classes.IRotationActionHandler, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Asks for confirmation and then has PoApp remove all backups the program created, passing
        /// the current processor. After the success message it calls HandleForceRefresh so the view
        /// is rebuilt once the files are gone. If the user answers No, nothing happens.
        /// </summary>
        void HandleDeleteAllBackups()
        {
            string sTitle = Lang._("Photooptimizer.Mainwindow.DeleteAllBackups.title", "Really delete backups?");
            string sText;
            sText = Lang._("Photooptimizer.Mainwindow.DeleteAllBackups.Text", "Do you really want to delete all backup files created by the program?\n\nIf you select yes, all copies of your original unmodified photos will be deleted. This cannot be undone.\n\nThe backup files will be permanently deleted. Proceed?");

            POMessagebox msgBox = new POMessagebox(sTitle, sText, POMessagebox.MessageImage.Question, POMessagebox.MessageButton.YesNo, "");
            if (msgBox.HandleShowModalDarkenParent())
            {
                log.Info("Force delete all backups");
                PoApp.Instance.ForceDeleteAllBackups(m_ActualImageProcessor);

                sTitle = Lang._("Photooptimizer.Mainwindow.BackupsDeleted.title", "Backups deleted");
                sText = Lang._("Photooptimizer.Mainwindow.BackupsDeleted.Text", "The backup files were deleted successfully.");
                new POMessagebox(sTitle, sText, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK, "").HandleShowModalDarkenParent();
                HandleForceRefresh();
            }
        }

        /// <summary>
        /// Closing is logged first so the log shows that shutdown was requested from here.
        /// </summary>
        void CloseApp()
        {
            log.Info("Calling close...");
            Close();
        }


        /// <summary>
        /// Collects garbage first and then rebuilds both images with a size update. It restarts the
        /// ImageChangedTransition storyboard and invalidates both the window and mainView so the
        /// change is drawn at once.
        /// </summary>
        void HandleForceRefresh()
        {
            HandleGCCollect();
            updateImages(true, true, true);

            this.BeginStoryboard((Storyboard)this.Resources["ImageChangedTransition"], HandoffBehavior.SnapshotAndReplace);
            this.InvalidateVisual();
            mainView.InvalidateVisual();
        }

        /// <summary>
        /// Closes open tool actions and disposes the processor. It keeps m_SelectedImageUri,
        /// because deleteActualImageObject gets false, and then updates which controls are enabled.
        /// </summary>
        void clearImages()
        {
            mainToolMenu.closeAllActions(true);
            deleteActualImageObject(false);
            HandleUpdateEnable();
        }

        /// <summary>
        /// Changes the view only when the original-only mode is active, and then moves to
        /// horizontal mode. Both mainView and the selector control are set so the shown mode and
        /// the selector agree.
        /// </summary>
        public void handleResetViewMode()
        {
            if (mainView.GetViewMode() == MainCommands.vm_original)
            {
                mainView.SetViewMode(MainCommands.vm_horizontal);
                viewModeSelectorCtrl.SetViewMode(MainCommands.vm_horizontal);
            }
        }

        /// <summary>
        /// Only bSizeChanged selects the work done: true reloads both pictures and their size
        /// through mainView, and false refreshes only the modified image. The method returns true
        /// on success. Any exception is logged, error -100 is shown and the method returns false.
        /// </summary>
        public bool updateImages(bool bOriginal, bool bModified, bool bSizeChanged)
        {
            try
            {
                // The snapshot is taken before the images change, so mainViewCachedImage still
                // shows the previous picture while the ImageChangedTransition storyboard runs.
                updateCachedImageForTransition();

                if (bSizeChanged)
                {
                    mainView.updateImagesAndSize(Globals.PictureIdOriginal, Globals.PictureIdModified);
                }
                else
                {
                    mainView.updateModifiedImage(false, true);
                }

                this.BeginStoryboard((Storyboard)this.Resources["ImageChangedTransition"], HandoffBehavior.SnapshotAndReplace);
                mainView.InvalidateVisual();
                HandleUpdateEnable();
                return true;
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                HandleShowError(-100);
            }

            return false;
        }

        /// <summary>
        /// Renders mainScrollViewer into a Pbgra32 bitmap at 96 dpi, sized to the viewer's actual
        /// size, and shows it in mainViewCachedImage. Exceptions are only logged, so a failed
        /// snapshot never stops an image update.
        /// </summary>
        void updateCachedImageForTransition()
        {
            try
            {
                // The casts truncate, so an actual width of 800.6 gives an 800-pixel bitmap.
                int width = (int)mainScrollViewer.ActualWidth;
                int height = (int)mainScrollViewer.ActualHeight;

                // Before the first layout pass the actual size is 0, and RenderTargetBitmap cannot
                // be created with a zero size. The method therefore returns and leaves the old
                // snapshot in place.
                if (width <= 0 || height <= 0)
                {
                    return;
                }

                // The layout transform is taken off while rendering so the bitmap holds the
                // untransformed content, and it is put back right after.
                Transform oldTransform = mainScrollViewer.LayoutTransform;
                mainScrollViewer.LayoutTransform = null;

                RenderTargetBitmap render = new RenderTargetBitmap(
                width, height, 96, 96, PixelFormats.Pbgra32);
                render.Render(mainScrollViewer);

                mainViewCachedImage.Source = render;

                mainScrollViewer.LayoutTransform = oldTransform;

            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

        }

        /// <summary>
        /// Detaches the processor from mainView before disposing it, so the view is not left
        /// holding a disposed object. Garbage is collected before and after to free the image
        /// memory. Passing true also forgets m_SelectedImageUri. A later
        /// reloadActualImageObjectByUri with the same URI then loads the file again instead of
        /// returning early.
        /// </summary>
        void deleteActualImageObject(bool bClearActualImageUri)
        {
            HandleGCCollect();
            try
            {
                //just in case it is still set
                mainView.setImageProcessor(null);
                mainView.InvalidateVisual();
                if (m_ActualImageProcessor != null)
                    m_ActualImageProcessor.Dispose();
                m_ActualImageProcessor = null;

                if (bClearActualImageUri)
                {
                    m_SelectedImageUri = null;
                }

                HandleUpdateEnable();

            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
            HandleGCCollect();
        }

        /// <summary>
        /// Loads the file at uri into a new processor and shows it. A null uri disposes the
        /// processor and clears the URI. A file that does not exist leaves everything unchanged.
        /// The URI that is already loaded returns at once. When the load fails or reports an error,
        /// a message is shown unless bQuiet is set, and the processor is disposed.
        /// m_SelectedImageUri still holds the new URI in that case. Exceptions are logged.
        /// </summary>
        void reloadActualImageObjectByUri(Uri uri, bool bQuiet)
        {

            HandleGCCollect();
            try
            {
                if (uri == null)
                {
                    deleteActualImageObject(true);
                    return;
                }

                if (!Peru.System.FileExists(uri)) { return; }

                if (m_SelectedImageUri != null && m_SelectedImageUri.Equals(uri))
                {
                    //it is not changed, no need to reload
                    return;
                }

                // The URI is recorded before loading, so it stays set even when loading fails
                // below.
                m_SelectedImageUri = uri;

                if (uri != null)
                {
                    // The snapshot of the old picture is taken before the processor is disposed,
                    // so the transition starts from what was on screen.
                    updateCachedImageForTransition();
                    deleteActualImageObject(false);

                    //group will created also during summary generation will be ignored there
                    Lang._("pop.loadImageInfo", "Could not load the image. It is possible that the file format is not supported.");
                    Lang._("pop.loadImageInfo", "Could not load the image. It is possible that the file format is not supported.");
                    Lang._("pop.loadImageError.HEIC.HevcCodecMissing", "Could not load the HEIC image - no HEVC decoder found.");
                    Lang._("pop.loadImageError.HEIC.LoadingError", "Could not load the HEIC image. It is possible that the file format is not supported.");

                    // A null result is treated as an unsupported file format.
                    m_ActualImageProcessor = PoApp.Instance.POS_LoadEditImage(uri);

                    if (m_ActualImageProcessor == null && !bQuiet)
                    {
                        // Dispatcher.Invoke runs the delegate synchronously on the UI thread, so
                        // the method waits until the message box is closed.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                () =>
                                {
                                    log.Info("error loading image - file format not supported");

                                    string sTitle = Lang._("Photooptimizer.Information.Title", "Information");
                                    string sText = Lang._("pop.loadImageInfo", "Could not load the image. It is possible that the file format is not supported.");
                                    new POMessagebox(sTitle, sText, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK, "").HandleShowModalDarkenParent();
                                }
                        ));
                    }
                    else
                    {
                        // A non-empty loading error means a processor was created but reported a
                        // problem. The shown text is looked up by its error id, with the
                        // processor's own text as the fallback.
                        string sError = m_ActualImageProcessor.GetLoadingError();
                        string sErrorId = m_ActualImageProcessor.GetLoadingErrorId();

                        if (sError.Length > 0 && !bQuiet)
                        {
                            if (sErrorId.StartsWith("pop.loadImageError.HEIC"))
                            {
                                /* 
                                 * present eg. following error message:
                                 * Could not load the HEIC image (Error 0xc00d36b4).
                                 * You can install the HEIF codec extension in the Microsoft Store to add HEIC support.
                                 * Please check if the file format is supported and the Photooptimizer is up to date.
                                 */

                                Int32 nLast = sError.LastIndexOf(")");
                                // The last parenthesised part is split off so that only the text
                                // before it is translated. For example, "Load failed (E1)" has "("
                                // at 12 and ")" at 15, which gives sPart1 "Load failed " and
                                // sPart2 "(E1)". A "(" at position 0, or a ")" that does not
                                // follow it, leaves the whole text in sPart1.
                                Int32 nStartLast = sError.LastIndexOf("(");

                                String sPart1 = sError;
                                String sPart2 = "";

                                try
                                {
                                    if (nStartLast > 0 && nLast > nStartLast)
                                    {
                                        sPart1 = sError.Substring(0, nStartLast);
                                        sPart2 = sError.Substring(nStartLast);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Exception(ex);
                                    sPart1 = sError;
                                    sPart2 = "";
                                }


                                // The text before the parenthesis is the default for the error id,
                                // and the untranslated part in parentheses is added back after a
                                // space.
                                sError = Lang._(sErrorId, sPart1);

                                if (sPart2.Length > 0)
                                {
                                    sError = sError + " " + sPart2;
                                }

                            }
                            else
                            {
                                // Errors that are not HEIC errors are translated as a whole, with
                                // the processor's text as the default.
                                sError = Lang._(sErrorId, sError);
                            }

                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                    () =>
                                    {
                                        // sError is captured by the lambda, so the localized text
                                        // built above is the one that is logged and shown.
                                        log.Info("error loading image: " + sError);

                                        string sText = Lang._("Photooptimizer.Information.Text", "Information:\n\n%TEXT%");
                                        sText = sText.Replace("%TEXT%", sError);

                                        string sTitle = Lang._("Photooptimizer.Information.Title", "Information");
                                        new POMessagebox(sTitle, sText, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK, "").HandleShowModalDarkenParent();
                                    }
                            ));

                            // The processor that reported the error is disposed after the message
                            // has been closed.
                            deleteActualImageObject(false);
                        }
                        else if (!m_ActualImageProcessor.IsValid() && !bQuiet)
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                  () =>
                                  {
                                      log.Info("error loading image - file format not supported");

                                      string sText = Lang._("pop.loadImageInfo", "Could not load the image. It is possible that the file format is not supported.");

                                      string sTitle = Lang._("Photooptimizer.Information.Title", "Information");
                                      new POMessagebox(sTitle, sText, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK, "").HandleShowModalDarkenParent();
                                  }
                            ));

                            deleteActualImageObject(false);
                        }
                        else
                        {
                            try
                            {
                                // On success the view takes the processor, and the transition
                                // animates from the cached snapshot. If this step fails, the error
                                // is logged and the generic message is shown, but the processor is
                                // kept.
                                mainView.setImageProcessor(m_ActualImageProcessor);

                                this.BeginStoryboard((Storyboard)this.Resources["ImageChangedTransition"], HandoffBehavior.SnapshotAndReplace);
                            }
                            catch (Exception ex)
                            {
                                log.Exception(ex);
								
								string text = Lang._("pop.loadImageInfo", "Could not load the image. It is possible that the file format is not supported.");

								string sCaption = Lang._("Photooptimizer.Information.Title", "Information");
                                new POMessagebox(sCaption, text, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK, "").HandleShowModalDarkenParent();


                            }
                        }
                    }
                    // Collects garbage again once loading is done, to free memory from the old
                    // processor or a failed load.
                    HandleGCCollect();
                }
                else
                {
                    clearImages();
                }
                // Runs on every path that did not return early, so the view and control states
                // match the new processor or the cleared one.
                mainView.InvalidateVisual();

                HandleUpdateEnable();
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

        }
        /// <summary>
        /// Connects the viewer controls: mainView is initialised with the scroll viewer and the
        /// zoom control, and zoomControl is then initialised with mainView. The multi-picture
        /// viewer starts hidden, and the selector shows the view's current mode.
        /// </summary>
        void InitPictureViewers()
        {
            multiPictureViewer.Visibility = Visibility.Hidden;
            mainScrollViewer.Init();
            mainView.Init(mainScrollViewer, zoomControl);
            viewModeSelectorCtrl.ViewModeSelectionWindow = viewmodeSelectionWindow;
            viewModeSelectorCtrl.Init();
            viewModeSelectorCtrl.SetViewMode(mainView.GetViewMode());

            autoOptimizeButton.OptimizeSelectionWindow = optimizeSelectionWindow;

            // Input from the scroll viewer goes to mainView, and mainView sends no output events
            // onward.
            mainScrollViewer.inputEventListener = mainView;
            mainView.outputEventListener = null;
            mainView.InvalidateVisual();

            zoomControl.Init(mainView);
        }


        void handleFileListArrangeItems(bool bVertical)
        {
            FileListStateControl.ArrangeItems(bVertical);
        }

        /// <summary>
        /// m_bBlockSelectionChange makes FilesListBox_SelectionChanged ignore the item-by-item
        /// events fired during bulk selection, so UpdateSelectionChange runs once at the end.
        /// Exceptions from the list are ignored, and the flag is reset either way.
        /// </summary>
        void handleSelectAllFiles()
        {
            if (m_fileListBox == null) { return; }
            m_bBlockSelectionChange = true;
            try
            {
                m_fileListBox.SelectAllItems();
            }
            catch (Exception)
            {
            }
            m_bBlockSelectionChange = false;
            UpdateSelectionChange();
        }

        void handleUnselectAllFiles()
        {
            if (m_fileListBox == null) { return; }
            m_bBlockSelectionChange = true;
            // Images are cleared before the items are unselected, and the flag keeps the
            // intermediate selection events from reloading anything.
            clearImages();
            try
            {
                m_fileListBox.UnSelectAllItems();
            }
            catch (Exception)
            {
            }
            m_bBlockSelectionChange = false;
            UpdateSelectionChange();
        }
        /// <summary>
        /// Applies the current file-list selection to the view. If ensureChangesSaved returns
        /// false, nothing changes and m_LastSelectedUris keeps the old selection. When the
        /// selection moves between one file and several, the visible controls are swapped. For
        /// example, going from 1 to 3 selected items shows the preview grid and hides the scroll
        /// viewer, zoom, previous/next buttons and view-mode grid.
        /// </summary>
        void UpdateSelectionChange()
        {
            if (m_fileListBox == null) { return; }
            // check if all changes are saved
            if (!ensureChangesSaved())
            {
                return;
            }

            // The previous URIs are kept so the preview-grid check below can compare them with the
            // new selection.
            var previousSelectedUris = m_LastSelectedUris;
            m_LastSelectedUris = m_fileListBox.GetSelectedItemUris();

            bool bChangeToMultipleSelection = (m_LastSelectedUris.Count > 1);

            //it has changed
            if (bChangeToMultipleSelection != m_bMultipleImagesSelected)
            {
                m_bMultipleImagesSelected = bChangeToMultipleSelection;

                multiPictureViewer.Visibility = m_bMultipleImagesSelected ? Visibility.Visible : Visibility.Hidden;
                if (!m_bMultipleImagesSelected) { multiPictureViewer.ClearAll(); }

                mainScrollViewer.Visibility = m_bMultipleImagesSelected ? Visibility.Hidden : Visibility.Visible;
                zoomControl.Visibility = m_bMultipleImagesSelected ? Visibility.Hidden : Visibility.Visible;

                prevfileControl.Visibility = m_bMultipleImagesSelected ? Visibility.Hidden : Visibility.Visible;
                nextfileControl.Visibility = m_bMultipleImagesSelected ? Visibility.Hidden : Visibility.Visible;

                viewModeGridControl.Visibility = m_bMultipleImagesSelected ? Visibility.Hidden : Visibility.Visible;
                viewModeSelectorCtrl.IsEnabled = !m_bMultipleImagesSelected;
                // If batch optimisation is not allowed, auto-optimise is disabled and covered by
                // RectHideAutoOptimize while several images are selected.
                if (!PoApp.Instance.Features.bAllowBatchProcessingOptimize)
                {
                    autoOptimizeButton.IsEnabled = !m_bMultipleImagesSelected;
                    RectHideAutoOptimize.Visibility = m_bMultipleImagesSelected ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            if (m_bMultipleImagesSelected)
            {
                // In multi-select mode the single-image processor is disposed and its URI cleared,
                // so going back to one selected file always reloads it.
                deleteActualImageObject(true);
                List<BitmapSource> maplist = m_fileListBox.GetSelectedItemImages();
                // The preview grid is rebuilt when the number of selected images or the selected
                // files differ from the previous selection.
                if (multiPictureViewer.Count() != maplist.Count || previousSelectedUris == null || !previousSelectedUris.SequenceEqual(m_LastSelectedUris))
                {
                    clearImages();
                    List<Uri> selectedUris = m_fileListBox.GetSelectedItemUris();
                    multiPictureViewer.setMultipictureBitmaps(maplist, selectedUris);
                }

            }
            else
            {
                // With one selection, or with several selected under the single view, the first
                // selected URI is loaded. An empty selection passes null, which clears the image
                // and its URI.
                if (m_LastSelectedUris.Count > 0)
                {
                    reloadActualImageObjectByUri(m_LastSelectedUris[0], false);
                }
                else
                {
                    reloadActualImageObjectByUri(null, false);
                }

                HandleUpdateEnable();
            }

        }


        /// <summary>
        /// Does nothing while a bulk operation has set m_bBlockSelectionChange. Otherwise it closes
        /// tool actions and resets the command mode before applying the selection. The dispatcher
        /// call runs synchronously. m_bClearFilelist is read when the delegate runs and skips the
        /// update while the list is being cleared.
        /// </summary>
        private void FilesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_bBlockSelectionChange) { return; }

            mainToolMenu.closeAllActions(true);
            HandleCheckMode(MainCommands.none);

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    () =>
                    {
                        if (!m_bClearFilelist)
                        {
                            UpdateSelectionChange();
                        }
                    }
            ));

            UpdateUsability();
        }


        /// <summary>
        /// The clear button and the select buttons are enabled only while the list holds at least
        /// one item.
        /// </summary>
        void UpdateUsability()
        {
            ClearFileListButton.IsEnabled = m_fileListBox.GetItemCount() > 0;
            FileListStateControl.SelectButtonsIsEnabeld(m_fileListBox.GetItemCount() > 0);
        }

        /// <summary>
        /// Uploads the modified versions of the selected images through the upload wizard, passing
        /// "Testalbum" as the album name. An empty selection shows a message instead. Exceptions
        /// are swallowed, but the darkening is always undone.
        /// </summary>
        void HandleUpdload(Photooptimizer.wizard.classes.UploadWizardRunner.UploadType uploadType)
        {
            if (m_fileListBox == null) { return; }
            mainToolMenu.closeAllActions(false);
            List<Uri> images = GetSelectedModifiedImages();

            HandleDarkenEffect(true);

            try
            {
                if (images.Count > 0)
                {
                    Photooptimizer.wizard.classes.UploadWizardRunner.doFileUpload(this, this, uploadType, images.ToArray(), "Testalbum");
                }
                else
                {
                    string sText = Lang._("Photooptimizer.Mainwindow.NoImageSelected.Message", "Please select at least one image to be uploaded.");
                    new POMessagebox(Lang._("Photooptimizer.Mainwindow.NoImageSelected.Caption", "No image selected"), sText, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK, "").HandleShowModalDarkenParent();

                }

            }
            catch
            {

            }

            HandleDarkenEffect(false);
        }

        /// <summary>
        /// Deletes the selected files after confirmation. Only the first selected URI is checked
        /// for read-only media, and if that check fails nothing is deleted. The file list is
        /// updated first, and the files are then removed from disk through PoApp.DeleteFile.
        /// m_lastActionCommand is reset even when nothing is selected.
        /// </summary>
        void handleDeleteFiles()
        {
            if (m_fileListBox == null) { return; }
            m_lastActionCommand = MainCommands.none;

            List<Uri> uris = m_fileListBox.GetSelectedItemUris();
            if (uris.Count > 0)
            {
                if (PoApp.Instance.IsFileOnReadOnlyMedium(uris[0]))
                {
                    string sText = Lang._("Photooptimizer.Mainwindow.DeleteReadOnly.Message", "The selected images cannot be deleted. They are either being used by another program or read-only.");
                    new POMessagebox(Lang._("Photooptimizer.Mainwindow.DeleteReadOnly.Caption", "Read-Only Error"), sText, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK, "").HandleShowModalDarkenParent();
                    return;
                }

                string mes = Lang._("Photooptimizer.Mainwindow.Delete.Message", "Permanently delete the selected image files?");
                if (new POMessagebox(Lang._("Photooptimizer.Mainwindow.Delete.Caption", "Delete Images"), mes, POMessagebox.MessageImage.Delete, POMessagebox.MessageButton.YesNo, "").HandleShowModalDarkenParent())
                {
                    clearImages();
                    // The best-fit unselected item is found before the selected items are removed,
                    // so the id refers to an item that stays in the list. A negative id means no
                    // selection is made afterwards.
                    int bestFitId = m_fileListBox.GetBestFitUnselectedItemId();
                    if (m_fileListBox != null && m_fileListBox.GetSelectedCount() > 0)
                    {
                        // Loading is interrupted before the selected files are removed from the
                        // list.
                        m_fileListBox.BreakLoading();
                        m_fileListBox.RemoveSelectedFiles();
                    }

                    if (bestFitId >= 0)
                    {
                        m_fileListBox.SelectItem(bestFitId, true);
                    }

                    // The URIs were collected before the list changed, so every file that was
                    // selected is deleted from disk.
                    foreach (Uri u in uris)
                    {
                        PoApp.Instance.DeleteFile(u);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the effects-folder dialog modally while the window is darkened. Exceptions are
        /// logged, and the darkening is always removed.
        /// </summary>
        void handleOpenEffectsFolderDialog()
        {
            PoApp.AppFeatures f = PoApp.Instance.Features;
            HandleDarkenEffect(true);
            try
            {
                EffectsFolderDialog effectsDialog = new EffectsFolderDialog();
                effectsDialog.HandleShowModal();
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
            HandleDarkenEffect(false);
        }

        /// <summary>
        /// A positive result from the settings dialog reloads the stored settings. The open
        /// processor gets metadata storage (default 1), original-file-date use (default 0) and JPEG
        /// quality. Adding subfolders is allowed only when the stored value equals 1, with 1 as the
        /// default.
        /// </summary>
        void handleEditSettings()
        {
            int nRet = 0;
            HandleDarkenEffect(true);

            try
            {
                SettingsDialog dlg = new SettingsDialog();
                nRet = dlg.HandleShowModal(m_ActualImageProcessor);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
            HandleDarkenEffect(false);

            if (nRet > 0)
            {
                if (m_ActualImageProcessor != null)
                {
                    int nUseOriginalDate = MainWindow.Instance.LoadInt(Globals.REG_USEORIGINALFILEDATE, 0);
                    int nStoreMedatada = MainWindow.Instance.LoadInt(Globals.REG_STOREMETADATA, 1);

                    int nQuality = MainWindow.Instance.LoadInt(Globals.REG_JPEGQUALITY, Globals.JPEG_DEFAULT_QUALITY);
                    // The arguments are passed in the order metadata, original date, quality.
                    m_ActualImageProcessor.UpdateParams(nStoreMedatada, nUseOriginalDate, nQuality);
                }

                m_bAllowedAddSubfolder = MainWindow.Instance.LoadInt(Globals.REG_ADDSUBFOLDER, 1) == 1;
            }
        }


        /// <summary>
        /// After the toolbar editor closes, the user tool buttons are rebuilt so any change made in
        /// the editor is shown.
        /// </summary>
        void handleUserToolsEdit()
        {
            mainToolMenu.closeAllActions(true);
            HandleDarkenEffect(true);
            try
            {
                toolbarEditor edit = new toolbarEditor();
                edit.CenterOnParent(this);
                edit.HandleShowModal();

                updateUserToolControl();

            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
            HandleDarkenEffect(false);
        }

        /// <summary>
        /// Lower bound of user tool slots; the first this many slots are always shown by
        /// updateUserToolControl.
        /// </summary>
        public int GetUserToolRangeMin()
        {
            return m_nUserToolMin;
        }

        /// <summary>
        /// Upper bound of user tool slots; updateUserToolControl creates at most this many buttons.
        /// </summary>
        public int GetUserToolRangeMax()
        {
            return m_nUserToolMax;
        }

        /// <summary>
        /// Rebuilds the user tool buttons. Each slot's command comes from the stored value
        /// REG_BUTTONCOMMAND_PREF plus the index, with a default for each index, and is checked
        /// with GetValidMainCommand. The first m_nUserToolMin slots are always added. After those,
        /// building stops at the first empty slot. For example, with min 3, max 8 and slots 0 to 4
        /// set, the loop adds 5 buttons and stops at slot 5.
        /// </summary>
        void updateUserToolControl()
        {
            PoApp.AppFeatures f = PoApp.Instance.Features;
            UserToolCtrl.ItemsPanel.Children.Clear();

            for (int i = 0; i < m_nUserToolMax; i++)
            {
                ToolBarMenuItemSmall button = new ToolBarMenuItemSmall();
                button.MainCommand = Globals.GetValidMainCommand(LoadInt64(Globals.REG_BUTTONCOMMAND_PREF + i.ToString(), (long)Globals.GetDefaultUserTool(i, f)));
                if (i > 0) { button.Margin = new Thickness(2, 0, 0, 0); }

                if (i < m_nUserToolMin || button.MainCommand != MainCommands.usertoolsnone)
                {
                    UserToolCtrl.ItemsPanel.Children.Add(button);
                }
                else
                {
                    break;
                }
            }

            // Layout is updated first, so the change notification reports the new width of the
            // user tool control.
            this.UpdateLayout();
            propertyChanged("UserToolCtrlActualWidth");
        }


        /// <summary>
        /// Shows the language dialog and then, whether or not the language changed, stores the
        /// current language ID. It also passes the ID to the internet component and rebuilds the
        /// main and context menus in the new language.
        /// </summary>
        void OnChangeLanguage()
        {
            HandleDarkenEffect(true);
            try
            {
                LanguageDialog dlg = new LanguageDialog("PhotooptimizerCS", "", "");
                dlg.CenterOnParent(this);
                dlg.Header = new HeaderUserControl();
                dlg.HandleShowModal();
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
            HandleDarkenEffect(false);

            StoreString(Globals.REG_CURRENT_LANGUAGE, Ash_Lang2.AshLangManager.CurrentLanguage.FullID);
            Ash_Inet.Ash_Inet2.ainet_SetProductLang(Ash_Lang2.AshLangManager.CurrentLanguage.FullID);
            InitMainMenu();
            UpdateContextMenu();
        }

        /// <summary>
        /// Opens the export dialog at 70% of the window size, so a 1200×800 window gives 840×560.
        /// The dialog's result is returned, and ExportedFileName is filled by the dialog. An
        /// exception is logged and returns false.
        /// </summary>
        bool DoExportDialog(ExportDialogMode mode, Uri FileName, ref Uri ExportedFileName)
        {
            ExportDialog dlg = new ExportDialog(mode, m_SelectedImageUri, FileName);
            double w = this.Width;
            double h = this.Height;
            dlg.Width = w * 0.7;
            dlg.Height = h * 0.7;
            dlg.CenterOnParent(this);
            bool bRet = false;


            HandleDarkenEffect(true);
            try
            {
                bRet = dlg.HandleShowModal(m_ActualImageProcessor, ref ExportedFileName);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
            HandleDarkenEffect(false);

            return bRet;
        }

        /// <summary>
        /// Shows a save dialog with one filter for sDefaultExtension. For example, ".jpg" gives
        /// ".jpg files|*.jpg". It starts in the stored last save-as path if that exists as a
        /// folder, and in sDefaultFolder otherwise. It returns the chosen path, or "" on cancel.
        /// </summary>
        public string OpenSaveAsDialog(string sDefaultFolder, string sfilenameNoExtension, string sDefaultExtension, bool bForceGivenExtension, ref bool bUserChangedExtension)
        {
            bUserChangedExtension = false;

            System.Windows.Forms.SaveFileDialog myFileDialogSave = new System.Windows.Forms.SaveFileDialog();
            string sFilesText = Ash_Lang2.Interop.Lang._("pop.fileFilter.files", "files");
            myFileDialogSave.Filter = sDefaultExtension + " " + sFilesText + "|*" + sDefaultExtension;
            myFileDialogSave.DefaultExt = sDefaultExtension;
            myFileDialogSave.FilterIndex = 0;

            String sInitialDir = sDefaultFolder;
            // This holds the last save-as path; it is used as the start folder
            // only if it exists as a folder.
            string sLastSaveAsPath = LoadString(Globals.REG_LAST_SAVEAS_DIRECTORY, string.Empty);
            if (!string.IsNullOrEmpty(sLastSaveAsPath))
            {
                //only update folder, if it exists
                if (Peru.System.FolderExists(new Uri(sLastSaveAsPath)))
                    sInitialDir = sLastSaveAsPath;
            }

            myFileDialogSave.InitialDirectory = sInitialDir;
            myFileDialogSave.FileName = sfilenameNoExtension + sDefaultExtension;
            myFileDialogSave.DefaultExt = sDefaultExtension;

            System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.OK;

            HandleDarkenEffect(true);
            try
            {
                dialogResult = myFileDialogSave.ShowDialog();
            }
            catch
            {
            }

            HandleDarkenEffect(false);

            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                string saveAsFilename = myFileDialogSave.FileName;
                // The extension check ignores case. With ".jpg" forced, "photo.PNG" becomes
                // "photo.PNG.jpg" and bUserChangedExtension is set to true.
                if (bForceGivenExtension)
                {
                    if (!saveAsFilename.ToLower().EndsWith(sDefaultExtension.ToLower()))
                    {
                        bUserChangedExtension = true;
                        saveAsFilename = saveAsFilename + sDefaultExtension;
                    }
                }

                // This stores the full chosen file name under the last-save-as key.
                StoreString(Globals.REG_LAST_SAVEAS_DIRECTORY, saveAsFilename);
                return saveAsFilename;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Exports the current image through the export dialog, allowing several extensions, and
        /// adds the exported file to the list. File watchers are off while the dialog runs and are
        /// turned back on through the file list whether or not the export succeeded.
        /// </summary>
        public void SaveAndCompressImage()
        {
            mainToolMenu.closeAllActions(true);
            DisableFileWatchers();
            Uri exportedUri = null;
            if (DoExportDialog(ExportDialogMode.MultipleExtensions, null, ref exportedUri))
            {
                List<Uri> newUris = new List<Uri>();
                newUris.Add(exportedUri);

                AddFilesToList(newUris);
            }
            m_fileListBox.EnableWatchers();
        }

        /// <summary>
        /// Saves the current image under a new name. The current file's extension sets the default.
        /// If saving to that extension is not supported, the preferred save extension is used
        /// instead, and the suggested name gets it. The dialog starts in the stored last save-as
        /// folder if it exists, and in the image's folder otherwise.
        /// </summary>
        void HandleSaveAs()
        {
            mainToolMenu.closeAllActions(true);

            bool bIsSaveSupported = false;
            string sDefaultExtension = "";
            if (Pathes.HasFileExtension(m_SelectedImageUri))
            {
                sDefaultExtension = Pathes.GetFileExtension(m_SelectedImageUri);
                bIsSaveSupported = PoApp.Instance.IsSaveSupportedOnFileExtension(sDefaultExtension);
            }
            // When the image has no extension, an empty string is passed and the preferred save
            // extension is returned for it.
            sDefaultExtension = PoApp.Instance.GetPrefferredFileExtensionSave(sDefaultExtension);

            System.Windows.Forms.SaveFileDialog myFileDialogSave = new System.Windows.Forms.SaveFileDialog();
            myFileDialogSave.Filter = PoApp.Instance.GetSupportedFileExtensionsSave(sDefaultExtension);
            myFileDialogSave.FilterIndex = 0;
            myFileDialogSave.DefaultExt = sDefaultExtension;

            Uri initialPath = m_SelectedImageUri;
            if (Pathes.HasParentFolder(initialPath))
                initialPath = Pathes.GetParentFolderUri(initialPath);

            string sLastSaveAsPath = LoadString(Globals.REG_LAST_SAVEAS_DIRECTORY, string.Empty);
            if (!string.IsNullOrEmpty(sLastSaveAsPath))
            {
                Uri uriLastSaveAsPath = new Uri(sLastSaveAsPath);

                //only update folder, if it exists
                if (Peru.System.FolderExists(uriLastSaveAsPath))
                    initialPath = uriLastSaveAsPath;
            }

            myFileDialogSave.InitialDirectory = Pathes.UriToNativePath(initialPath);

            if (Pathes.HasFilename(m_SelectedImageUri))
            {
                if (bIsSaveSupported)
                {
                    myFileDialogSave.FileName = Pathes.GetFilename(m_SelectedImageUri);
                }
                else
                {
                    myFileDialogSave.FileName = Pathes.GetFileNameWithoutExtension(m_SelectedImageUri) + sDefaultExtension;
                }
            }
            myFileDialogSave.DefaultExt = sDefaultExtension;

            Uri saveAsUri = null;

            DisableFileWatchers();
            System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.OK;

            HandleDarkenEffect(true);
            try
            {
                dialogResult = myFileDialogSave.ShowDialog();
            }
            catch
            {
            }
            HandleDarkenEffect(false);


            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                if (m_ActualImageProcessor == null) { return; }

                saveAsUri = Pathes.NativePathToUri(myFileDialogSave.FileName);
                // Only the parent folder of the chosen file is stored as the last save-as path.
                StoreString(Globals.REG_LAST_SAVEAS_DIRECTORY, saveAsUri.ParentFolderURI.ToString());
                bool bAccessError = PoApp.Instance.IsFileOnReadOnlyMedium(saveAsUri);
                if (!bAccessError)
                {
                    // The extended export dialog is used only when that feature is enabled and the
                    // export dialog supports the chosen file type. Otherwise the processor saves
                    // directly.
                    bool bExtendedDialog = ((PoApp.Instance.Features.bExtendedExportDialog) && ExportDialog.SupportsFile(saveAsUri));

                    if (bExtendedDialog)
                    {
                        Uri expUri = null;
                        if (DoExportDialog(ExportDialogMode.SingleExtension, saveAsUri, ref expUri))
                        {
                            if (expUri != null)
                            {
                                // The processor is disposed and its URI cleared before the
                                // exported file is added to the list, so the new file is loaded
                                // from disk rather than taken from the old processor.
                                deleteActualImageObject(true);
                                addFiletoListAndExclusiveSelect(expUri);

                                HandleUpdateEnable();
                            }
                        }
                        else
                        {
                            // Cancelling the export dialog clears saveAsUri. bAccessError stays
                            // false, so no error message follows.
                            saveAsUri = null;
                        }
                    }
                    else
                    {
                        int nReturn = 0;
                        // SaveAs reports its status in nReturn, and any non-zero value is shown to
                        // the user as the read-only message.
                        m_ActualImageProcessor.SaveAs(saveAsUri, ref nReturn);
                        deleteActualImageObject(true);
                        addFiletoListAndExclusiveSelect(saveAsUri);


                        if (nReturn != 0)
                        {
                            bAccessError = true;
                        }
                        else
                        {
                            //we use exact the given Filename because it should not differ in the name
                            String savedFilePath = System.IO.Path.GetFullPath(myFileDialogSave.FileName);

                            //we asume the new bmp is in the same folder 
                            Uri savedFileUri = Pathes.NativePathToUri(savedFilePath);
                            setCurrentFolderUri(savedFileUri);
                        }

                        HandleUpdateEnable();
                    }
                }

                // The message uses the file name of saveAsUri before the variable is cleared.
                if (bAccessError)
                {
                    string sText = Lang._("Photooptimizer.Mainwindow.SaveAsReadOnly.text", "The file '%NAME%' cannot be saved because it is on a read-only medium. \n\nPlease save to another location.");
                    sText = sText.Replace("%NAME%", saveAsUri.Filename);

                    string sTitle = Lang._("Photooptimizer.Mainwindow.SaveAsReadOnly.title", "Cannot save");
                    saveAsUri = null;

                    new POMessagebox(sTitle, sText, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK, "").HandleShowModalDarkenParent();
                }
            }

            m_fileListBox.EnableWatchers();
        }

        /// <summary>
        /// Runs the wallpaper export wizard while the window is darkened. Exceptions are swallowed,
        /// and the darkening is always removed.
        /// </summary>
        void HandleSaveAsWallpaper()
        {

            HandleDarkenEffect(true);
            try
            {
                Photooptimizer.wizard.classes.UploadWizardRunner.doBackgroundExport(this, this);
            }
            catch
            {

            }
            HandleDarkenEffect(false);

        }


        /// <summary>
        /// Passes nMode to the processor's wallpaper export and returns true only when that returns
        /// 0. Without a loaded image it returns false.
        /// </summary>
        public bool ExportImageAsWallpaper(int nMode)
        {
            if (m_ActualImageProcessor == null) { return false; }

            if (m_ActualImageProcessor.exportImageAsWallpaper(nMode) == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Forwards the live-action parameters to the processor and returns its result. It returns
        /// -1 when no image is loaded.
        /// </summary>
        public int UpdateLiveAction_3i_1b(int nParamCount, int nValue1, int nValue2, int nValue3, bool bValue1)
        {

            if (m_ActualImageProcessor == null) { return -1; }

            return m_ActualImageProcessor.UpdateLiveAction_3i_1b(nParamCount, nValue1, nValue2, nValue3, bValue1);
        }

        /// <summary>
        /// Same forwarding as the three-integer overload, with two integers. It also returns -1
        /// without a processor.
        /// </summary>
        public int UpdateLiveAction_2i_1b(int nParamCount, int nValue1, int nValue2, bool bValue1)
        {
            if (m_ActualImageProcessor == null) { return -1; }

            return m_ActualImageProcessor.UpdateLiveAction_2i_1b(nParamCount, nValue1, nValue2, bValue1);
        }


        /// <summary>
        /// Forwards one integer and one string to the processor, and returns -1 when no image is
        /// loaded.
        /// </summary>
        public int UpdateLiveAction_1i_1s(int nValue1, string sValue1)
        {
            if (m_ActualImageProcessor == null) { return -1; }

            return m_ActualImageProcessor.UpdateLiveAction_1i_1s(nValue1, sValue1);
        }
    }
}

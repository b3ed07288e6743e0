/*
 * Routes menu, toolbar and internal commands for the main window to their handlers.
 * HandleMainCommands is the public entry: it closes open tool actions, blocks commands not allowed
 * in the free version behind an upgrade dialog, opens tool tab submenus for toolbar actions, and
 * then calls doCommand. doCommand sends the command to doBatchProcessing when several images are
 * selected, and to handleDoMainCommand otherwise. handleDoMainCommand chooses a path by the
 * command's bit prefix: Ash_Inet2 menu items, background image processing, view modes, or a plain
 * switch. Batch runs set m_bBlockInputs and m_BatchCommand, and the completion callback clears
 * both on the dispatcher thread; m_bAbortBatchProcessing is read by the status callback to stop a
 * run.
 */
using Common;
using Peru;
using Photooptimizer.Controls;
using Photooptimizer.export.classes;
using Photooptimizer.Interop;
using Photooptimizer.Interop.classes;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Uri = Peru.Uri;


namespace Photooptimizer
{
    public partial class MainWindow : Window, IMainWindow, classes.IFileListInfoProvider, classes.IRotationActionHandler
    {

        // use for commands that should be sent to the MainThread
        private void handleDoMainCommand(classes.MainCommands command)
        {
            // Recorded before any branch, including the Ash_Inet2 path. HandleMainCommands
            // compares a new command against this value to tell whether a toolbar command is being
            // run again.
            m_lastActionCommand = command;

            log.Info("MainCommand : " + command.ToString());
            // A command counts as an Ash_Inet2 item only when all bits of ainetprefix are set.
            // Such commands never reach the image or switch paths below, because every branch here
            // returns.
            if (((ulong)command & classes.Globals.ainetprefix) == classes.Globals.ainetprefix)
            {
                // The send-log item is matched against the raw ainet_handle_sendlog value plus the
                // prefix. The enum member on its own therefore holds the value without the prefix.
                if ((ulong)command == ((ulong)classes.MainCommands.ainet_handle_sendlog + classes.Globals.ainetprefix))
                {
                    SendReport("", "", true);
                    return;
                }
                // EnsureHandle creates the Win32 handle if the window has none yet, so the native
                // call always receives an owner handle.
                var wih = new System.Windows.Interop.WindowInteropHelper(this);
                var handle = wih.EnsureHandle();

                // The menu id is the command value minus the prefix; for example, prefix + 5
                // passes 5. Only AINET_RESULT_WILL_CLOSE_APP leads to shutdown. Any other result
                // just ends the command.
                if (Ash_Inet.Ash_Inet2.ainet_ProcessMenuItem(handle, (int)((ulong)command - classes.Globals.ainetprefix)) == Ash_Inet.Ash_Inet2.AinetResult.AINET_RESULT_WILL_CLOSE_APP)
                {
                    // just close it, no progress, no save, nothing
                    Application.Current.Shutdown();
                }
                return;
            }

            // The listed adjustment commands go to the background worker even though they lack the
            // direct-command prefix.
            bool bImageCommand = false;
            switch (command)
            {
                case classes.MainCommands.brightness:
                case classes.MainCommands.exposure:
                case classes.MainCommands.color_temperature:
                case classes.MainCommands.brightness_auto:
                case classes.MainCommands.color_temperature_auto:
                case classes.MainCommands.autofix:
                case classes.MainCommands.autolevel:
                case classes.MainCommands.autosaturation:
                case classes.MainCommands.autosharpness:
                case classes.MainCommands.autodespeckle:
                    bImageCommand = true;
                    break;
            }

            // Memory is collected before the heavy image work starts. If no image processor
            // exists, the command is dropped without feedback and no progress is shown.
            if (bImageCommand || ((ulong)command & classes.Globals.directCommandprefix) == classes.Globals.directCommandprefix)
            {
                HandleGCCollect();
                if (m_ActualImageProcessor != null)
                {
                    var worker = new POBackgroundWorker(false);
                    worker.DoWork += (s, e) =>
                    {
                        try
                        {
                            if (m_ActualImageProcessor != null)
                            {
                                // Only a successful DoCommand sets e.Result. If it throws, or the
                                // processor was cleared, Result stays null and the completion
                                // handler treats it as 0.
                                e.Result = m_ActualImageProcessor.DoCommand((ulong)command);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Exception(ex);
                        }
                    };

                    worker.RunWorkerCompleted += (s, e) =>
                    {
                        // A Result that is missing or not an int becomes 0. With result 0,
                        // updateImages gets (false, true, false); with 1 it gets (true, true,
                        // false); with 2 or more the last flag is also true. Negative results
                        // reach HandleShowError, which ends the app.
                        int result = e.Result is int ? (int)e.Result : 0;
                        HandleShowError(result);
                        updateImages(result > 0, true, result > 1);
                        handleResetViewMode();
                        // File watchers for the selected image are re-enabled only when the result
                        // is above 7 and an image is selected.
                        if (result > 7 && m_SelectedImageUri != null)
                        {
                            EnableFileWatchersByChangedUri(m_SelectedImageUri);
                        }
                        // Progress is hidden only after the images and view mode have been
                        // updated, so the indicator stays up until the new state is visible.
                        ShowMainProgress(false, classes.ProgressBarMode.none);
                        HandleForceRefresh();
                    };

                    // Progress is shown before the worker starts; the completion handler is the
                    // only place that hides it again.
                    ShowMainProgress(true, classes.ProgressBarMode.none);
                    worker.RunWorkerAsync();
                }
            }
            else if (((ulong)command & classes.Globals.viewModePrefix) == classes.Globals.viewModePrefix)
            {
                var feature = PoApp.Instance.Features;
                mainView.SetViewMode(command);
                viewModeSelectorCtrl.SetViewMode(command);
            }
            else
            {
                switch (command)
                {
                    case classes.MainCommands.prevfile:
                    case classes.MainCommands.nextfile:
                        // Steps one file forward or back; moveFileSelection wraps around the ends
                        // of the list.
                        moveFileSelection(command == classes.MainCommands.nextfile ? 1 : -1);
                        break;

                    // only feedback from the mix commands that is directly called by the mixerview
                    case classes.MainCommands.mix_noise:
                    case classes.MainCommands.mix_rotate_mirror:
                    case classes.MainCommands.mix_color:
                        HandleMixAction(command);
                        break;

                    case classes.MainCommands.email:
                        HandleUpdload(wizard.classes.UploadWizardRunner.UploadType.Mail);
                        break;

                    case classes.MainCommands.ashwebupload:
                        HandleUpdload(wizard.classes.UploadWizardRunner.UploadType.Ashupload);
                        break;

                    case classes.MainCommands.wallpaper:
                        HandleSaveAsWallpaper();
                        break;


                    case classes.MainCommands.savecompress:
                        SaveAndCompressImage();
                        break;

                    case classes.MainCommands.resize:
                        HandleResize();
                        break;


                    case classes.MainCommands.print:
                        HandlePrint();
                        break;


                    case classes.MainCommands.zoom_wheel_in:
                    case classes.MainCommands.zoom_wheel_out:
                    case classes.MainCommands.zoom_orig:
                    case classes.MainCommands.zoom_fit:
                        mainView.handleMoveCommand(command, true);
                        break;

                    case classes.MainCommands.zoom_plus:
                        zoomControl.Zoom_Plus();
                        break;

                    case classes.MainCommands.zoom_minus:
                        zoomControl.Zoom_Minus();
                        break;
                    case classes.MainCommands.saveas:
                        HandleSaveAs();
                        break;


                    case classes.MainCommands.openfolder:
                        HandleBrowseActiveFolder();
                        break;

                    case classes.MainCommands.openfile:
                        HandleBrowseFile();
                        break;

                    case classes.MainCommands.clear_list:
                        HandleClearImageList();
                        break;
                    case classes.MainCommands.remove_file:
                        HandleRemoveFiles();
                        break;
                    case classes.MainCommands.deleteallbackups:
                        HandleDeleteAllBackups();
                        break;

                    case classes.MainCommands.exitprogram:
                        CloseApp();
                        break;

                    case classes.MainCommands.refresh:
                        HandleForceRefresh();
                        break;

                    case classes.MainCommands.window:
                        // The click handlers are called with a null sender and null event args, so
                        // they must not depend on either.
                        normalscreenbutton_Click(null, null);
                        break;

                    case classes.MainCommands.fullscreen:
                        fullscreenbutton_Click(null, null);
                        break;

                    case classes.MainCommands.optimizeall:
                        // nothing pro here, handled through HandleAfterMakeResident
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            handleSelectAllFiles();
                            this.HandleMainCommands(classes.MainCommands.autooptimize);
                        }));
                        break;

                    case classes.MainCommands.autooptimize:
                        handleAutoOptimize2();
                        break;

                    // these are only forwarded from the MainWindow menu
                    case classes.MainCommands.language:
                        OnChangeLanguage();
                        break;


                    case classes.MainCommands.helpcontents:
                        ShowHelp(classes.Globals.HelpIDContents);
                        break;
                    case classes.MainCommands.helpsearch:
                    case classes.MainCommands.helpidsupport:
                    case classes.MainCommands.helpidupgrade:
                        // We don't have those pages
                        break;

                    case classes.MainCommands.helpidpurchase:
                        break;
                    case classes.MainCommands.usertoolsedit:
                        handleUserToolsEdit();
                        break;
                    case classes.MainCommands.effectsfolder:
                        handleOpenEffectsFolderDialog();
                        break;
                    case classes.MainCommands.settings:
                        handleEditSettings();
                        break;
                    case classes.MainCommands.helpabout:
                        HandleShowAboutDialog();
                        break;

                    case classes.MainCommands.cut:
                    case classes.MainCommands.emboss:
                    case classes.MainCommands.solarize:
                    case classes.MainCommands.image_frame:
                    case classes.MainCommands.blur:
                    case classes.MainCommands.swirl:
                    case classes.MainCommands.thresholdadaptive:
                    case classes.MainCommands.filter_user:
                    case classes.MainCommands.oilpaint:
                    case classes.MainCommands.hue_sat_light:
                    case classes.MainCommands.alignhorizont:
                    case classes.MainCommands.image_overlay:
                        break;

                    // A store command saves the pending changes through handleSaveChanges with
                    // true.
                    case classes.MainCommands.store/*toolbarbuttonstore*/:
                        handleSaveChanges(true);
                        break;

                    case classes.MainCommands.arrangehorizontal:
                        handleFileListArrangeItems(false);
                        break;

                    case classes.MainCommands.arrangevertical:
                        handleFileListArrangeItems(true);
                        break;

                    case classes.MainCommands.delete:
                        handleDeleteFiles();
                        break;

                    case classes.MainCommands.selectall:
                        handleSelectAllFiles();
                        break;
                    case classes.MainCommands.unselect:
                        handleUnselectAllFiles();
                        break;


                    case classes.MainCommands.autoexportfolder:
                        // do nothing
                        break;

                    case classes.MainCommands.suppressevents:
                        break;
                    default:
                        break;

                }
            }
        }


        /// <summary>
        /// Thin wrapper used by doCommand and by the fallback path of doBatchProcessing.
        /// </summary>
        private void doMainCommand(classes.MainCommands command)
        {
            handleDoMainCommand(command);
        }

        // called by batchprocessing when aborting, called from wpf main thread 
        public void AbortBatchProcessing()
        {
            // Only sets the flag. The run stops at the next status callback, which reports the
            // negated flag back to the batch processor.
            m_bAbortBatchProcessing = true;
        }

        // called within wpf main thread from batchprocessing
        private bool bp_BatchProcessingStatus(classes.CBatchProcessing sender, Uri currentUri, double fProgress)
        {
            // Invoke runs the update on the window dispatcher and waits for it to finish. A null
            // uri keeps the current background image, and a negative progress keeps the current
            // value, so a caller can report one without the other.
            Dispatcher.Invoke(new Action(() =>
            {
                if (currentUri != null)
                {
                    circleProgressBar.setBackgroundImage(currentUri);
                }
                if (fProgress >= 0)
                {
                    circleProgressBar.setNewProgress(fProgress);
                }

            }));
            // return true to continue loading and false to let the loading process fail
            return !m_bAbortBatchProcessing;
        }
        // called within wpf main thread
        private void bp_BatchProcessingCompleted(classes.CBatchProcessing sender, List<Uri> aChangedUris, List<classes.CBatchProcessing.RenamedInfo> aRenamedUris, int OptimizingFeedbackLevel, int nErrorCode, string sErrorMessage)
        {

            // happend that while a BatchProcessing was active that the user could enter the settings-window, the changes was stopped and
            // the processing was canceled -> so now the login in this function is fragiled
            if (m_fileListBox == null)
            {
                // When the file list is gone, the callback returns before any UI update or
                // notification.
                return;
            }

            // Any nonzero error code replaces the reported feedback level with -1.
            m_nBatchProcessingOptimizingLevel = OptimizingFeedbackLevel;
            if(nErrorCode != 0)
            {
                m_nBatchProcessingOptimizingLevel = -1;
            }
            // Renames are applied before the change notifications, so the changed-file calls for
            // renamed items use the new names. A renamed file receives both a rename call and a
            // change call.
            Dispatcher.Invoke(new Action(() =>
            {
                ShowMainProgress(false, classes.ProgressBarMode.circle);
                m_fileListBox.FinalizeBatchProcessing();
                m_fileListBox.EnableWatchers();
                foreach (var renamedInfo in aRenamedUris)
                {
                    m_fileListBox.HandleFileRenamed(renamedInfo.oldName, renamedInfo.newName);
                }
                foreach (var uri in aChangedUris)
                {
                    m_fileListBox.HandleFileChanged(uri);
                }
                foreach (var renamedInfo in aRenamedUris)
                {
                    m_fileListBox.HandleFileChanged(renamedInfo.newName);
                }
                // In multi-selection view the thumbnails are rebuilt from the selected items after
                // the file list has taken in the changes.
                if (m_bMultipleImagesSelected)
                {
                    var aBitmapSources = m_fileListBox.GetSelectedItemImages();
                    var aUris = m_fileListBox.GetSelectedItemUris();
                    multiPictureViewer.refreshMultipictureBitmaps(aBitmapSources, aUris);
                }

                // Every nonzero error code shows the read-only message, whatever its value. The
                // dialog is modal, so the steps below run only after it has been closed.
                if(nErrorCode != 0 )
                {
					var s = Ash_Lang2.Interop.Lang._("Photooptimizer.BatchProcessing.WriteProtectedFolder.Message", "The selected files are read-only and cannot be processed.");
					var dlg = new Dialogs.POMessagebox(Ash_Lang2.Interop.Lang._("Photooptimizer.BatchProcessing.WriteProtectedFolder.Caption", "Cannot proceed"), s, Dialogs.POMessagebox.MessageImage.Information, Dialogs.POMessagebox.MessageButton.OK);
					dlg.HandleShowModalDarkenParent();

				}
                // Inputs are unblocked and the batch command is reset last, after the list has
                // been updated and any message has been closed.
                m_bBlockInputs = false;
                m_BatchCommand = classes.MainCommands.none;
            }));
        }

        /// <summary>
        /// Returns at once while inputs are blocked, so a second command cannot start a batch while
        /// one is running. The result of Init chooses the path: 0 runs the command as a
        /// single-image command, 1 starts the batch, -1 only unblocks, and any other value unblocks
        /// and throws.
        /// </summary>
        private void doBatchProcessing(classes.MainCommands command)
        {
            if (m_bBlockInputs)
            {
                return;
            }

            m_bBlockInputs = true;
            m_BatchCommand = command;

            var batchProcess = new classes.CBatchProcessing();
            var result = batchProcess.Init(command, "");
            if (result == 0)
            {
                // Inputs are unblocked before the command is passed on to the single-image path.
                m_bBlockInputs = false;

                doMainCommand(command);
            }
            else if (result == 1)
            {
                try
                {
                    // optimize selected items
                    if (!ensureChangesSaved())
                    {
                        // for cancel we have to unblock inputs!!
                        m_bBlockInputs = false;

                        return;
                    }
                    // PrepareBatchProcessing pairs with FinalizeBatchProcessing and EnableWatchers
                    // in the completion callback. The selected uris are read after the
                    // preparation.
                    m_fileListBox.PrepareBatchProcessing();
                    var aUris = m_fileListBox.GetSelectedItemUris();

                    // Both handlers are attached before DoBatch, so no status or completion report
                    // from the run can be missed.
                    batchProcess.BatchProcessingStatus += bp_BatchProcessingStatus;
                    batchProcess.BatchProcessingCompleted += bp_BatchProcessingCompleted;

                    // reset so a new processing can start
                    m_bAbortBatchProcessing = false;
                    log.Info("DoBatch");
                    // Progress is shown only when DoBatch returns true. When it returns false,
                    // inputs are unblocked here.
                    if (batchProcess.DoBatch(aUris.ToArray()))
                    {
                        ShowMainProgress(true, classes.ProgressBarMode.circle);
                    }
                    else
                    {
                        m_bBlockInputs = false;
                    }
                }
                catch (Exception ex)
                {
                    // On an exception, m_bBlockInputs is cleared here, because no completion
                    // handler may follow to clear it.
                    log.Exception(ex);
                    m_bBlockInputs = false;
                    ShowMainProgress(false, classes.ProgressBarMode.none);
                }
            }
            else if (result == -1)
            {
                m_bBlockInputs = false;
            }
            else
            {
                // we should never come here
                m_bBlockInputs = false;
                // Inputs are unblocked before the throw, so the window does not stay locked.
                throw new Exception("Internal error in doBatchProcessing");
            }
        }

        /// <summary>
        /// Zero and positive results do nothing. A negative result shows a Yes/No report dialog.
        /// Yes sends a crash report and runs CleanupLastCrashes. StartCloseTimer(1000) runs
        /// whichever answer is given.
        /// </summary>
        public void HandleShowError(int nResult)
        {
            if (nResult >= 0)
                return;

            // this is the pop up error so this could be connected with the Keys!!

            var s = Ash_Lang2.Interop.Lang._("Photooptimizer.Mainwindow.Error.ImageProcessing.Message", "The image could not be processed correctly. Please restart %APPNAME% and try again.");
            var s1 = Ash_Lang2.Interop.Lang._("Photooptimizer.Mainwindow.Error.ImageProcessingSendReport.Message", "The image could not be processed correctly.\n\nTo help us diagnose and fix the problem, you can send us a crash report.\n\nDo you want to send a report now?");

            var dlg = new Dialogs.POMessagebox(Ash_Lang2.Interop.Lang._("Photooptimizer.Error.Caption", "Error detected"), s1,
                Dialogs.POMessagebox.MessageImage.Error,
                Dialogs.POMessagebox.MessageButton.YesNo);
            var result = dlg.HandleShowModalDarkenParent();
            if (result)
            {
                SendReport("error detected during image processing", "Crash Report %APPNAME%", true);
                ((App)Application.Current).CleanupLastCrashes();
            }

            // we could not continue working with the app, so close it
            StartCloseTimer(1000);
        }

        /// <summary>
        /// Returns false when no image is loaded; otherwise the image processor reports whether
        /// there are changes.
        /// </summary>
        private bool HasChanges()
        {
            if (m_ActualImageProcessor == null)
                return false;

            return m_ActualImageProcessor.HasChanges();
        }

        /// <summary>
        /// Same null rule as HasChanges, but asks about unsaved changes only.
        /// </summary>
        private bool HasUnsavedChanges()
        {
            if (m_ActualImageProcessor == null)
                return false;

            return m_ActualImageProcessor.HasUnsavedChanges();
        }

        /// <summary>
        /// Pushes the current selection count, item count, change flags and processor presence to
        /// the menu data so menu entries can be enabled or disabled. Exceptions are logged instead
        /// of being passed on.
        /// </summary>
        public void HandleUpdateEnable()
        {
            if (m_fileListBox == null)
            {
                // when handling closeevent
                return;
            }

            var bTransEnable = m_fileListBox.GetSelectedItemUris().Count() == 1 && m_ActualImageProcessor != null;
            var bFileListItemSelected = m_fileListBox.GetSelectedItemUris().Count() != 0;
            try
            {
                if (m_MenuItemData != null)
                {


                    // The last argument reports whether the normal-screen button is hidden, which
                    // is how the menu learns the app is in window mode.
                    m_MenuItemData.UpdateEnable(m_fileListBox.GetSelectedItemUris().Count(),
                    m_fileListBox.GetItemCount(),
                    HasChanges(), HasUnsavedChanges(),
                    m_ActualImageProcessor != null,
                     normalscreenbutton.Visibility != Visibility.Visible
                     );
                }
                else
                {
                    log.Info("m_MenuItemData is null!!");
                }
            }
            catch (System.Exception ex)
            {
                log.Exception(ex);
            }
        }


        /// <summary>
        /// The order of steps matters. Open tool actions are closed first, exit is handled before
        /// the feature check, blocked commands stop at the upgrade dialog, toolbar actions may open
        /// a tab and return, the check mode can veto the command, and only then does doCommand run
        /// and the enable state get refreshed.
        /// </summary>
        public void HandleMainCommands(classes.MainCommands command, bool isToolbarAction = false)
        {
            var previousActionCommand = classes.MainCommands.none;

            var bDirectCommand = ((ulong)command & classes.Globals.directCommandprefix) == classes.Globals.directCommandprefix;
            var bToolbarAllowed = ((ulong)command & classes.Globals.toolbarAllowedPrefix) == classes.Globals.toolbarAllowedPrefix;

            // Tool actions are closed for any toolbar action, and for direct commands that are not
            // toolbar-allowed. previousActionCommand is set only for a toolbar action whose
            // command is both direct and toolbar-allowed and differs from the last command.
            if ((bDirectCommand && !bToolbarAllowed) || isToolbarAction)
            {
                if (bDirectCommand && bToolbarAllowed && m_lastActionCommand != command)
                {
                    // in this case this is a reexcution of a last toolmenu command, so it should keep open and also catch the undo-command if available
                    previousActionCommand = m_lastActionCommand;
                }
                // handle tabmenu items
                mainToolMenu.closeAllActions(false);
            }
            // Exit is handled before the feature check, so the upgrade dialog never blocks closing
            // the app.
            if (command == classes.MainCommands.exitprogram)
            {
                CloseApp();
                return;
            }
            var freatures = PoApp.Instance.Features;
            // A command not allowed in the free version is never run. The dialog is shown over a
            // darkened window, and its exceptions are swallowed so that the darkening is always
            // removed.
            if (!(classes.Globals.isCommandAllowedFreeVersion(command, freatures)))
            {
                HandleDarkenEffect(true);
                try
                {
                    var upgradeDialogPro = new Dialogs.UpgradeDialogPro(command);

                    upgradeDialogPro.ShowDialog();
                }
                catch { }
                HandleDarkenEffect(false);
                return;
            }


            if (isToolbarAction)
            {
                // The toolbar command is mapped to its main tab command, and the matching tab item
                // is then searched for among the tab panel children.
                var mmCommand = mainToolMenu.getMainTabMenuFromCommand(command);
                Controls.TabMenuItem tabItem = null;

                // find tab pane handler with commmand
                foreach (Controls.TabMenuItem item in toolTabMenuPanel.Children)
                {
                    if (item.MainCommand == mmCommand)
                    {
                        tabItem = item;
                        break;
                    }
                }
                if (tabItem != null)
                {
                    handleToolTabMenuItem(mmCommand, tabItem);

                    // The result of HandleCheckMode is ignored on this path, unlike the general
                    // check further below.
                    var subCommand = mainToolMenu.getSubPanelFromCommand(command);

                    HandleCheckMode(subCommand);
                    var mainmenu2 = mainToolMenu.getItem(subCommand);

                    if (mainmenu2 != null)
                    {
                        // The submenu is opened only if it is not already open. A direct command, or
                        // one whose entry has no panel (print, delete, ...), runs only in that case,
                        // as a click on the entry runs it; both paths return without the common
                        // handling below.
                        if (!mainmenu2.getState())
                        {
                            mainToolMenu.closeAllActions();
                            mainmenu2.openSubMenu(true);
                            if (((ulong)command & classes.Globals.directCommandprefix) == classes.Globals.directCommandprefix || !mainmenu2.HasSub)
                            {
                                doCommand(command);
                            }
                        }


                        return;
                    }
                }
                else
                {
                    // command could be an undo, so handle the undocommand
                    if (previousActionCommand!= classes.MainCommands.none)
                    {
                        doCommand(command);
                        var previousActionTabCommand = mainToolMenu.getMainTabMenuFromCommand(previousActionCommand);
                        if (((ulong)previousActionTabCommand & classes.Globals.stayopenUndoPrefix) != classes.Globals.stayopenUndoPrefix)
                        {
                            // ums so not possible. Sometims the action should only be executed or sometimes the tabwindow should stay open
                            return;
                        }
                        HandleCheckMode(previousActionTabCommand);
                        var mainmenu2 = mainToolMenu.getItem(previousActionTabCommand);
                        if (mainmenu2 != null)
                        {
                            if (!mainmenu2.getState())
                            {
                                mainmenu2.openSubMenu(true);
                            }

                            return;
                        }
                    }
                }

            }


            // A false result from HandleCheckMode stops the command before it is run.
            if (!(HandleCheckMode(command)))
            {
                return;
            }
            // For clear_list, loading and viewer threads are stopped and the selection is reset
            // while m_bClearFilelist is true. doCommand then runs HandleClearImageList through the
            // switch.
            if (command == classes.MainCommands.clear_list)
            {
                if (m_fileListBox != null)
                {
                    m_bClearFilelist = true;
                    m_fileListBox.BreakLoading();
                    multiPictureViewer.CancelThreads();
                    m_fileListBox.SelectItem(0);
                    UpdateSelectionChange();
                    UpdateUsability(); // we force updating of usability to get the ainet-licensing-state, if the application has to be closed within the progress window
                    m_bClearFilelist = false;
                }
            }


            // HandleUpdateEnable runs right after doCommand returns. For commands handled by the
            // background worker, this happens before the worker has finished.
            doCommand(command);
            HandleUpdateEnable();

            return;
        }

        /// <summary>
        /// The multi-selection flag alone decides whether a command takes the batch path or the
        /// single-image path.
        /// </summary>
        private void doCommand(classes.MainCommands command)
        {
            if (m_bMultipleImagesSelected)
            { // note: AutocropJoin on multiple Images makes no sense, so no need to de/ activate it (menu or toolbar)

                doBatchProcessing(command);
            }
            else
            {
                doMainCommand(command);
            }
        }

        /// <summary>
        /// WaitForPendingFinalizers blocks the calling thread until the finalizers queued by the
        /// collection have run.
        /// </summary>
        private void HandleGCCollect()
        {
            GC.Collect(); // makes no sense to call GC before processing new big files for it should have enough memory already, but also not harmful in this situation.
            GC.WaitForPendingFinalizers();

        }


        /// <summary>
        /// Fits the view, then remaps the action buttons of the mix entry. For example, mix_color
        /// gets sepia, greyscale and invert, and mix_noise gets addnoise and autoreducenoise.
        /// </summary>
        private void HandleMixAction(classes.MainCommands command)
        {
            mainView.handleMoveCommand(classes.MainCommands.zoom_fit);

            if (command == classes.MainCommands.mix_rotate_mirror)
            {
                // when rotation/Mirror is in mix-mode we redirect some buttons to rotation/mirror buttons
                mainToolMenu.getItem(command).setActionButtonValues(classes.MainCommands.rotate_l, classes.MainCommands.rotate_r, classes.MainCommands.mirror_v, classes.MainCommands.mirror_h);
            }
            if (command == classes.MainCommands.mix_noise)
            {

                mainToolMenu.getItem(command).setActionButtonValues(classes.MainCommands.addnoise, classes.MainCommands.autoreducenoise);
            }
            if (command == classes.MainCommands.mix_color)
            {

                mainToolMenu.getItem(command).setActionButtonValues(classes.MainCommands.sepia, classes.MainCommands.greyscale, classes.MainCommands.invert);
            }
        }

        // fetch the real image size from our image corecomponent
        public System.Windows.Size GetRealImageSize()
        {
            if (m_ActualImageProcessor != null)
            {
                return new System.Windows.Size(m_ActualImageProcessor.GetRealWidth(), m_ActualImageProcessor.GetRealHeight());
            }
            // A size of (-1, -1) stands for no loaded image.
            return new System.Windows.Size(-1, -1);
        }


        // handle resize action, when call from outside resize dialog show animation, else (command from dialog)
        // command is from the Resize dialog itself
        private void HandleResize()
        {
            // to resize a part of the view, switch to full-mode
            mainView.handleMoveCommand(classes.MainCommands.zoom_fit);

            if (m_ActualImageProcessor != null)
            {
                mainToolMenu.getItem(classes.MainCommands.resize).setResizeHandler();
            }
        }

        /// <summary>
        /// No selection returns an empty list, and a multi-selection or an image without unsaved
        /// changes returns the selected uris. A single image with unsaved changes is exported to a
        /// temporary PNG. On success the list holds only that file; on an export error or an
        /// exception, commandResult stays nonzero and the original uris are returned.
        /// </summary>
        private List<Uri> GetSelectedModifiedImages()
        {
            // check if there is a need to save temporary due some unsaved changes, then create temporary files and return theese as selected uris
            var aUris = m_fileListBox.GetSelectedItemUris();
            if (aUris.Count == 0)
                return new List<Uri>();

            if (aUris.Count > 1)
                return aUris;

            if (m_ActualImageProcessor == null || !HasUnsavedChanges())
                return aUris;

            var commandResult = -1;
            var destPath = "";

            HandleDarkenEffect(true);
            try
            {
                using (var parameters = classes.ExportSettingsTempFile.CreateExportSettings(aUris[0], ExportFormat.png))
                {
                    using (var exportResult = m_ActualImageProcessor.ExportImage(parameters))
                    {
                        commandResult = exportResult.GetResultValue();
                        destPath = exportResult.GetString("destfilename", "");
                    }
                }
            }
            catch (Exception error)
            {
                log.Exception(error);
            }
            HandleDarkenEffect(false);

            if (commandResult != 0)
            {
                return aUris;
            }

            aUris.Clear();
            aUris.Add(new Uri(destPath));
            return aUris;
        }

        private void HandlePrint()
        {
            if (m_fileListBox == null) return;
            // Open tool actions are closed before the print source is chosen.
            // GetSelectedModifiedImages may replace the selected image with an exported copy, so
            // unsaved edits get printed.
            mainToolMenu.closeAllActions(false);
            var aUris = GetSelectedModifiedImages();
            
           
                var imagesToPrint = aUris.ToArray();
            

            // A missing setting defaults to 1, so the system print dialog is used unless the
            // stored value is 0.
            var nUseSystemPrintDialog = Instance.LoadInt(classes.Globals.REG_USESYSTEMPRINTDIALOG, 1);
            var bUseSystemDialog = nUseSystemPrintDialog != 0;

            
            
            HandleDarkenEffect(true);
            // Print exceptions are swallowed so that the darkening is always removed afterwards.
            try
            {
                if (bUseSystemDialog)
                {
                    printing.classes.PrintController.printImagesSystemDialog(this, imagesToPrint);
                }
                else
                {
                    printing.classes.PrintController.printImagesOwnDialog(this, imagesToPrint);
                }
            }
            catch { }
            HandleDarkenEffect(false);
            
            

        }

        private void moveFileSelection(int delta)
        {
            if(m_fileListBox == null)
            {
                return;
            }

            // when moving with cursor-keys in fileview too fast, it can happen that the system cannot handle the events fast enough.
            // so selected indexes can get lost. To circumvent this, we call the GCCollector  to give the system some time to handle the selection-
            // events and display the correct images
            HandleGCCollect();
            // An empty list or no current item (index -1) leaves the selection unchanged.
            int nCount = this.m_fileListBox.GetItemCount();
            if (nCount == 0)
            {// nothing to do
                return;
            }
            int currIndex = this.m_fileListBox.GetActualItemIndex();
            if (currIndex == -1)
            {
                return;
            }
            currIndex += delta;

            // The index wraps around in both directions. With 5 items, index 4 plus 1 gives 5,
            // which becomes 0; index 0 minus 1 gives -1, which becomes 4.
            while (currIndex < 0)
            {
                currIndex += nCount;
            }
            while (currIndex >= nCount)
            {
                currIndex -= nCount;
            }

            // Unsaved changes are settled before the switch; if ensureChangesSaved returns false,
            // the current file stays selected.
            if (!(ensureChangesSaved()))
            {
                return;
            }


            setCurrFileIndex(currIndex);
        }
    }
}

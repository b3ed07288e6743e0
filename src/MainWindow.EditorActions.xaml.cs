/*
 * Starts and finishes the main window's interactive editing tools. Most start handlers first
 * require a loaded m_ActualImageProcessor and force a garbage collection. They then create or
 * reuse a tool-specific editor, route the scroll viewer's input and the view's output listener to
 * it, repaint, and hand the editor to the matching tool-menu panel. The onEnd… callbacks marshal
 * onto the UI thread and call handle…EndAction methods, which finish and drop the editor under a
 * darkening effect, reset the check mode and optionally refresh the images. Live-action tools
 * bracket this with InitLiveAction and EndLiveAction on the processor, while multi-image effects
 * run a CBatchProcessing job guarded by m_bBlockInputs until its completion handler updates the
 * file list.
 */
using Ash_Lang2.Interop;
using Peru;
using Photooptimizer.classes;
using Photooptimizer.Controls;
using Photooptimizer.Dialogs;
using Photooptimizer.Interop.classes;
using Photooptimizer.ToolMenuPanels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Uri = Peru.Uri;

namespace Photooptimizer
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  ///
  public partial class MainWindow : Window, IMainWindow, IFileListInfoProvider, IRotationActionHandler, INotifyPropertyChanged
  {
    /// <summary>
    /// Forwards the six integer values unchanged to the active processor. It returns -1 when no
    /// image processor is loaded, so callers get a distinct result instead of a null dereference.
    /// </summary>
    public int UpdateLiveAction_6i(int nParamCount, int nValue1, int nValue2, int nValue3, int nValue4, int nValue5, int nValue6)
    {
      if (m_ActualImageProcessor == null)
        return -1;

      return m_ActualImageProcessor.UpdateLiveAction_6i(nParamCount, nValue1, nValue2, nValue3, nValue4, nValue5, nValue6);
    }

    /// <summary>
    /// Same forwarding as UpdateLiveAction_6i with eight integers, and the same -1 result when no
    /// processor is loaded.
    /// </summary>
    public int UpdateLiveAction_8i(int nParamCount, int nValue1, int nValue2, int nValue3, int nValue4, int nValue5, int nValue6, int nValue7, int nValue8)
    {
      if (m_ActualImageProcessor == null)
        return -1;

      return m_ActualImageProcessor.UpdateLiveAction_8i(nParamCount, nValue1, nValue2, nValue3, nValue4, nValue5, nValue6, nValue7, nValue8);
    }

    /// <summary>
    /// The processor's float variant takes an explicit count, so the fixed three doubles are always
    /// passed with a count of 3.
    /// </summary>
    public int UpdateLiveAction_3f(double f1, double f2, double f3)
    {
      if (m_ActualImageProcessor == null)
        return -1;

      return m_ActualImageProcessor.UpdateLiveAction_3f(3, f1, f2, f3);
    }

    #region BleachingAction    

    /// <summary>
    /// Here the garbage collection runs before the processor check, so it happens even when the
    /// method then returns without starting the tool.
    /// </summary>
    private void handleStartBleachingAction(MainCommands command)
    {
      HandleGCCollect();

      if (m_ActualImageProcessor == null)
        return;

      // An existing editor is reused. The end handler sets the field to null, so after a finished
      // action the next start gets a fresh editor.
      if (m_BleachingEditor == null)
        m_BleachingEditor = new CBleachingImageEditor(mainView, mainView);

      // Both listener hooks are redirected to the editor before the panel starts, and
      // InvalidateVisual forces a repaint with the new output listener in place.
      mainScrollViewer.inputEventListener = m_BleachingEditor;
      mainView.outputEventListener = m_BleachingEditor;
      mainView.InvalidateVisual();

      // The parameter info object is disposed when this using block ends, so the panel and editor
      // get it only while being set up here.
      using (PO_CommandParamInfoObject commandInfo = m_ActualImageProcessor.getLiveActionParamInfos((ulong)command))
      {
        menuItemMain mim = mainToolMenu.getItem(command);
        mim.startPanelHandler_CircleTool(command, commandInfo, m_BleachingEditor);
        // The editor is initialised from the panel only when the submenu panel is a
        // CircleActionPanel. Otherwise Init is skipped and the editor stays as constructed.
        CircleActionPanel cap = mim.getSubMenuPanel() as CircleActionPanel;
        if (cap != null)
          m_BleachingEditor.Init(cap);
      }
    }

    #region delegates

    /// <summary>
    /// Dispatcher.Invoke runs the end handler synchronously on the window's UI thread, so this
    /// callback can be raised from another thread and returns only after the handler has finished.
    /// </summary>
    public void onEndBleachingAction(bool bBreak, bool bUpdateImages)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
      delegate ()
      {
          handleBleachingEndAction(bBreak, bUpdateImages);
      }
      )); 
    }
   
    public void handleBleachingEndAction(bool bBreak, bool bUpdateImages)
    {      
      // The darkening effect is switched on while the editor finishes and is switched off
      // afterwards.
      HandleDarkenEffect(true);
      // Exceptions from EndInit or Reset are logged and swallowed. This lets the darkening, mode
      // reset and image refresh below still run.
      try
      {
        if (m_BleachingEditor != null)
        {
          m_BleachingEditor.EndInit(bBreak);
          m_BleachingEditor.Reset();
          m_BleachingEditor = null;
        }
      }
      catch (Exception ex)
      {
        log.Exception(ex);
      }

      HandleDarkenEffect(false);

      // The check mode is always cleared first. If the action completed rather than broke off, it
      // is then set back to this tool and remembered as the last command.
      HandleCheckMode(MainCommands.none);

      // All three flags ask updateImages for a full refresh. This is skipped when the caller says
      // the images did not change.
      if (bUpdateImages)
        updateImages(true, true, true);

      if (!bBreak)
      {
        HandleCheckMode(MainCommands.bleaching_tooth);
        m_lastActionCommand = MainCommands.bleaching_tooth;
      }
    }

    #endregion delegates

    #endregion

    #region RemoveSpotAction

    /// <summary>
    /// Same start sequence as bleaching, except the processor is checked before the garbage
    /// collection.
    /// </summary>
    private void handleStartRemoveSpotAction(MainCommands command)
    {
      if (m_ActualImageProcessor == null)
        return;

      HandleGCCollect();

      if (m_RemoveSpotEditor == null)
        m_RemoveSpotEditor = new CRemoveSpotImageEditor(mainView, mainView);

      mainScrollViewer.inputEventListener = m_RemoveSpotEditor;
      mainView.outputEventListener = m_RemoveSpotEditor;
      mainView.InvalidateVisual();

      using (PO_CommandParamInfoObject commandInfo = m_ActualImageProcessor.getLiveActionParamInfos((ulong)command))
      {
        menuItemMain mim = mainToolMenu.getItem(command);
        mim.startPanelHandler_CircleTool(command, commandInfo, m_RemoveSpotEditor);
        CircleActionPanel cap = mim.getSubMenuPanel() as CircleActionPanel;
        if (cap != null)
          m_RemoveSpotEditor.Init(cap);
      }
    }

    #region delegates

    public void onEndRemoveSpotAction(bool bBreak, bool bUpdateImages)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
      delegate ()
      {
          handleRemoveSpotEndAction(bBreak, bUpdateImages);
      }
      ));
    }

    /// <summary>
    /// Same end sequence as bleaching, but EndInit and Reset are not wrapped in try/catch. An
    /// exception from them leaves the method before HandleDarkenEffect(false) and the mode reset.
    /// </summary>
    public void handleRemoveSpotEndAction(bool bBreak, bool bUpdateImages)
    {
      HandleDarkenEffect(true);
      if (m_RemoveSpotEditor != null)
      {
        m_RemoveSpotEditor.EndInit(bBreak);
        m_RemoveSpotEditor.Reset();
        m_RemoveSpotEditor = null;
      }

      HandleDarkenEffect(false);

      HandleCheckMode(MainCommands.none);

      if (bUpdateImages)
        updateImages(true, true, true);

      if (!bBreak)
      {
        HandleCheckMode(MainCommands.removespot);
        m_lastActionCommand = MainCommands.removespot;
      }
    }

    #endregion delegates

    #endregion

    #region CloneAreaAction

    /// <summary>
    /// Clone-area start follows the circle-tool pattern: it reuses the editor, redirects the
    /// listeners and initialises it from a CircleActionPanel when present.
    /// </summary>
    private void handleStartCloneAreaAction(MainCommands command)
    {
      if (m_ActualImageProcessor == null)
        return;

      HandleGCCollect();

      if (m_CloneAreaEditor == null)
        m_CloneAreaEditor = new CCloneAreaImageEditor(mainView, mainView);

      mainScrollViewer.inputEventListener = m_CloneAreaEditor;
      mainView.outputEventListener = m_CloneAreaEditor;
      mainView.InvalidateVisual();

      using (PO_CommandParamInfoObject commandInfo = m_ActualImageProcessor.getLiveActionParamInfos((ulong)command))
      {
        menuItemMain mim = mainToolMenu.getItem(command);
        mim.startPanelHandler_CircleTool(command, commandInfo, m_CloneAreaEditor);
        CircleActionPanel cap = mim.getSubMenuPanel() as CircleActionPanel;
        if (cap != null)
          m_CloneAreaEditor.Init(cap);
      }
    }
    #region delegates

    public void onEndCloneAreaAction(bool bBreak, bool bUpdateImages)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
      delegate ()
      {
          handleCloneAreaEndAction(bBreak, bUpdateImages);
      }
      ));
    }

    /// <summary>
    /// Clone-area end mirrors the remove-spot end: no exception handling, and the clone-area mode
    /// is re-checked only when bBreak is false.
    /// </summary>
    public void handleCloneAreaEndAction(bool bBreak, bool bUpdateImages)
    {
      HandleDarkenEffect(true);
      if (m_CloneAreaEditor != null)
      {
        m_CloneAreaEditor.EndInit(bBreak);
        m_CloneAreaEditor.Reset();
        m_CloneAreaEditor = null;
      }

      HandleDarkenEffect(false);

      HandleCheckMode(MainCommands.none);

      if (bUpdateImages)
        updateImages(true, true, true);

      if (!bBreak)
      {
        HandleCheckMode(MainCommands.clonearea);
        m_lastActionCommand = MainCommands.clonearea;
      }
    }

    #endregion delegates

    #endregion

    #region TextAction

    /// <summary>
    /// No image processor is required for watermarking. The view is first zoomed to fit so the
    /// whole image is visible while placing the watermark.
    /// </summary>
    private void handleStartWatermarkAction()
    {
      mainView.handleMoveCommand(MainCommands.zoom_fit, false);
      HandleGCCollect();

      if (m_WatermarkEditor == null)
        m_WatermarkEditor = new CWatermarkImageEditor(mainView, mainView);

      // Init is called on every start, including when an existing editor is reused. After that the
      // listeners are redirected.
      m_WatermarkEditor.Init();
      mainScrollViewer.inputEventListener = m_WatermarkEditor;
      mainView.outputEventListener = m_WatermarkEditor;
      mainView.InvalidateVisual();

      // The watermark menu item receives the editor as its action handler instead of going through
      // a parameter-info panel.
      mainToolMenu.getItem(MainCommands.watermark).setWatermarkActionHandler(m_WatermarkEditor);
    }

    /// <summary>
    /// Text start uses the same sequence as watermark: it zooms to fit, initialises the editor on
    /// every start and passes it to the text menu item.
    /// </summary>
    private void handleStartTextAction()
    {
      mainView.handleMoveCommand(MainCommands.zoom_fit, false);
      HandleGCCollect();

      if (m_TextEditor == null)
        m_TextEditor = new CTextEditor(mainView, mainView);

      m_TextEditor.Init();
      mainScrollViewer.inputEventListener = m_TextEditor;
      mainView.outputEventListener = m_TextEditor;
      mainView.InvalidateVisual();

      mainToolMenu.getItem(MainCommands.text).setTextActionHandler(m_TextEditor);
    }

    #region delegates

    /// <summary>
    /// Unlike the circle tools, watermark end does not call Reset. It hands input back to mainView
    /// and clears the output listener, so the view returns to normal interaction.
    /// </summary>
    public void handleWatermarkEndAction(bool bBreak, bool bUpdateImages)
    {
      HandleDarkenEffect(true);
      if (m_WatermarkEditor != null)
      {
        m_WatermarkEditor.EndInit(bBreak);
        m_WatermarkEditor = null;
      }

      HandleDarkenEffect(false);

      HandleCheckMode(MainCommands.none);

      m_lastActionCommand = MainCommands.none;
      mainScrollViewer.inputEventListener = mainView;
      mainView.outputEventListener = null;
      mainView.InvalidateVisual();

      if (bUpdateImages)
        updateImages(true, true, true);

      // On completion all tool-menu actions are closed. bUpdateImages is passed through rather
      // than a fixed true.
      if (!bBreak)
      {
        mainToolMenu.closeAllActions(bUpdateImages);
      }
    }

    /// <summary>
    /// Text end mirrors watermark end: it finishes the editor, restores the default listeners,
    /// leaves no last command and closes all actions when not broken off.
    /// </summary>
    public void handleTextEndAction(bool bBreak, bool bUpdateImages)
    {
      HandleDarkenEffect(true);
      if (m_TextEditor != null)
      {
        m_TextEditor.EndInit(bBreak);
        m_TextEditor = null;
      }

      HandleDarkenEffect(false);

      HandleCheckMode(MainCommands.none);

      m_lastActionCommand = MainCommands.none;
      mainScrollViewer.inputEventListener = mainView;
      mainView.outputEventListener = null;
      mainView.InvalidateVisual();

      if (bUpdateImages)
        updateImages(true, true, true);

      if (!bBreak)
      {
        mainToolMenu.closeAllActions(bUpdateImages);
      }
    }

    /// <summary>
    /// Marshals the watermark end onto the UI thread and waits for it to finish.
    /// </summary>
    public void onEndWatermarkAction(bool bBreak, bool bUpdateImages)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
      delegate ()
      {
        handleWatermarkEndAction(bBreak, bUpdateImages);
      }
      ));
    }

    /// <summary>
    /// Marshals the text end onto the UI thread and waits for it to finish.
    /// </summary>
    public void onEndTextAction(bool bBreak, bool bUpdateImages)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
      delegate ()
      {
        handleTextEndAction(bBreak, bUpdateImages);
      }
      ));
    }

    #endregion delegates

    #endregion

    #region ImageEffectsActions

    /// <summary>
    /// The command is stored both as the active live action and as the last action before the
    /// processor's live action is initialised. The return value of InitLiveAction is not checked
    /// here.
    /// </summary>
    private void handleStartSingleImageEffectsAction(MainCommands command)
    {
      if (m_ActualImageProcessor == null)
        return;

      m_ActualLiveActionCommand = command;
      m_lastActionCommand = m_ActualLiveActionCommand;

      HandleGCCollect();

      m_ActualImageProcessor.InitLiveAction((ulong)command, (uint)Process.GetCurrentProcess().Id, 0);

      if (m_SingleImageEffectsEditor == null)
        m_SingleImageEffectsEditor = new CSingleImageEffectsEditor(mainView, mainView);

      mainScrollViewer.inputEventListener = m_SingleImageEffectsEditor;
      mainView.outputEventListener = m_SingleImageEffectsEditor;
      mainView.InvalidateVisual();

      // The panel receives the editor, the currently selected image URI and false for the final
      // flag.
      this.mainToolMenu.getItem(command).startPanelHandler_ImageEffects(command, m_SingleImageEffectsEditor, m_SelectedImageUri, false);
    }

    #region delegates

    //From Delegate
    public void onEndImageEffectsAction(MainCommands command, bool bMultiplePicturesSelected, string sSelectedEffectUri, bool bBreak, bool bUpdateImages)
    {
      // A single callback serves both modes. With several pictures selected it runs or tears down
      // the batch path, otherwise it ends the single-image live action.
      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
      delegate ()
      {
        if(bMultiplePicturesSelected)
          handleMultiImageEffectsStartOrEndBatchProcessing(command, sSelectedEffectUri, bBreak, bUpdateImages);
        else
          handleSingleImageEffectsEndAction(command, bBreak, bUpdateImages);
      }
      ));
    }

    /// <summary>
    /// The processor's live action is ended before the editor's EndInit, inside one try. If
    /// anything throws, nErrorCode keeps its last assigned value, which is 0 when EndInit never
    /// returned.
    /// </summary>
    private void handleSingleImageEffectsEndAction(MainCommands command, bool bBreak, bool bUpdateImages)
    {
      int nErrorCode = 0;

      HandleDarkenEffect(true);
      try
      {
        if (m_ActualImageProcessor != null)
          m_ActualImageProcessor.EndLiveAction(false);

        if (m_SingleImageEffectsEditor != null)
        {
          nErrorCode = m_SingleImageEffectsEditor.EndInit(command, bBreak);
          m_SingleImageEffectsEditor = null;
        }
      }
      catch (Exception ex)
      {
        log.Exception(ex);
      }

      // The error code from EndInit is reported after the try block, so a nonzero result is shown
      // even though the editor field has already been cleared.
      HandleShowError(nErrorCode);

      HandleDarkenEffect(false);

      HandleCheckMode(MainCommands.none);

      m_lastActionCommand = MainCommands.none;
      mainScrollViewer.inputEventListener = mainView;
      mainView.outputEventListener = null;
      mainView.InvalidateVisual();

      if (bUpdateImages)
        updateImages(true, true, true);

      // When not broken off, all actions are closed with true regardless of bUpdateImages.
      if (!bBreak)
      {
        mainToolMenu.closeAllActions(true);
      }
    }

    /// <summary>
    /// The multi-image editor is bound to the multi-picture viewer and the tool menu instead of
    /// mainView, and no listener routing is done. Init receives the command on every start.
    /// </summary>
    private void handleStartMultiImageEffectsAction(MainCommands command)
    {
      if (m_ActualImageProcessor != null)
        return;

      m_ActualLiveActionCommand = command;
      m_lastActionCommand = m_ActualLiveActionCommand;

      HandleGCCollect();


      if (m_MultiImageEffectsEditor == null)
        m_MultiImageEffectsEditor = new CMultiImageEffectsEditor(multiPictureViewer, mainToolMenu);

      m_MultiImageEffectsEditor.Init(command);
    }

    /// <summary>
    /// Without a file list box nothing happens. If bBreak is false and an editor exists, the
    /// selected effect is applied as a batch. Otherwise, including bBreak false with no editor, the
    /// multi-image mode is torn down.
    /// </summary>
    public void handleMultiImageEffectsStartOrEndBatchProcessing(MainCommands command, string sEffectUri, bool bBreak, bool bUpdateImages)
    {
      if (m_fileListBox == null)
        return;

      if (!bBreak && m_MultiImageEffectsEditor != null)
      {
          doBatchProcessingImageEffects(command, sEffectUri);         
      }
      else
      {
        if (m_MultiImageEffectsEditor != null)
          m_MultiImageEffectsEditor.EndInit(bBreak);

        m_MultiImageEffectsEditor = null;

        mainToolMenu.closeAllActions(true);

        // The darkening is only switched off here. This path never switches it on.
        HandleDarkenEffect(false);
        HandleCheckMode(MainCommands.none);

        m_lastActionCommand = MainCommands.none;

        // The multi-picture viewer is refreshed from the file list's current selection. The image
        // list and the URI list come from the same selection.
        if (bUpdateImages)
        {
          List<BitmapSource> aImageList = m_fileListBox.GetSelectedItemImages();
          List<Uri> aUrisList = m_fileListBox.GetSelectedItemUris();
          multiPictureViewer.refreshMultipictureBitmaps(aImageList, aUrisList);
        }
      }
    }

    /// <summary>
    /// m_bBlockInputs acts as a reentry guard. It stays set only when DoBatch starts successfully,
    /// and the completion handler clears it then. Every other exit path clears it before leaving.
    /// </summary>
    private void doBatchProcessingImageEffects(MainCommands command, string sEffectUri)
    {
      if (m_bBlockInputs)
        return;

      m_bBlockInputs = true;
      m_BatchCommand = command;

      CBatchProcessing bp = new CBatchProcessing();

      // The pre-check result picks the path. 0 runs the command directly as a normal command, 1
      // runs a batch over the selection, -1 aborts quietly, and any other value throws.
      int nPreCheckResult = bp.Init(command, sEffectUri);

      if (nPreCheckResult == 0)
      {
        // The guard is cleared before doMainCommand, so that command runs with inputs unblocked.
        m_bBlockInputs = false;
        doMainCommand(command);
        return;
      }
      else if (nPreCheckResult == 1)
      {
        try
        {
          // If the user does not get pending changes saved, the batch is abandoned and inputs are
          // unblocked.
          if (!ensureChangesSaved())
          {
            m_bBlockInputs = false;
            return;
          }

          m_fileListBox.PrepareBatchProcessing();

          List<Uri> aUris = m_fileListBox.GetSelectedItemUris();

          // Status and completion handlers are attached and the abort flag is reset before DoBatch
          // starts, so the job's events reach this window.
          bp.BatchProcessingStatus += new CBatchProcessing.BatchProcessingStatusHandler(bp_BatchProcessingStatus);
          bp.BatchProcessingCompleted += new CBatchProcessing.BatchProcessingCompletedHandler(bp_BatchProcessingImageEffectsCompleted);
          m_bAbortBatchProcessing = false;

          log.Info("DoBatch");
          // The selected URIs are passed as an array. A true result means the job started, and the
          // circular progress is shown until completion. A false result only unblocks inputs.
          if (bp.DoBatch(aUris.ToArray()))
          {
            this.ShowMainProgress(true, ProgressBarMode.circle, true);
          }
          else
            m_bBlockInputs = false;
        }
        catch (Exception ex)
        {
          // A failure while preparing or starting the batch hides the progress and releases the
          // guard, so the window does not stay locked.
          log.Exception(ex);
          ShowMainProgress(false, ProgressBarMode.none, true);
          m_bBlockInputs = false;
        }
      }
      else if (nPreCheckResult == -1)
      {
        m_bBlockInputs = false;
        return;
      }
      else
      {
        m_bBlockInputs = false;
        throw new Exception("Internal error in doBatchProcessingImageEffects");
      }
    }

    /// <summary>
    /// Completion may be raised off the UI thread, so all file-list and UI work is marshalled
    /// through Dispatcher.Invoke.
    /// </summary>
    private void bp_BatchProcessingImageEffectsCompleted(CBatchProcessing sender, List<Uri> aChangedUris, List<CBatchProcessing.RenamedInfo> aRenamedUris, int OptimizingFeedbackLevel, int nErrorCode, string sErrorMessage)
    {
      if (m_fileListBox == null)
        return;
      
      this.Dispatcher.Invoke(
     (Action)(() =>
     {
       ShowMainProgress(false, ProgressBarMode.circle, true);

        // The file list leaves batch mode and its watchers are re-enabled before the batch results
        // are applied to it.
        m_fileListBox.FinalizeBatchProcessing();

       m_fileListBox.EnableWatchers();

       // Renames are applied before change notifications, so later lookups use the new names. For
       // example, a.jpg renamed to b.jpg gets HandleFileRenamed(a.jpg, b.jpg) and then
       // HandleFileChanged(b.jpg) in the third loop.
       foreach (CBatchProcessing.RenamedInfo ri in aRenamedUris)
         m_fileListBox.HandleFileRenamed(ri.oldName, ri.newName);

       foreach (Uri uriChanged in aChangedUris)
         m_fileListBox.HandleFileChanged(uriChanged);

       foreach (CBatchProcessing.RenamedInfo ri in aRenamedUris)
         m_fileListBox.HandleFileChanged(ri.newName);

       // In multi-selection mode the thumbnails are reloaded from the updated selection. The
       // multi-image editor, if still active, is re-initialised against them.
       if (m_bMultipleImagesSelected)
       {
         List<BitmapSource> aImageList = m_fileListBox.GetSelectedItemImages();
         List<Uri> aUrisList = m_fileListBox.GetSelectedItemUris();
         multiPictureViewer.refreshMultipictureBitmaps(aImageList, aUrisList);

         if (m_MultiImageEffectsEditor != null)
           m_MultiImageEffectsEditor.ReInit();
       }

       // Any nonzero error code shows the same read-only message as a modal box that darkens its
       // parent. The error text passed in is not used here.
       if (nErrorCode != 0)
       {
         string sMessage = Lang._("Photooptimizer.BatchProcessing.WriteProtectedFolder.Message", "The selected files are read-only and cannot be processed.");
         new POMessagebox(
                Lang._("Photooptimizer.BatchProcessing.WriteProtectedFolder.Caption", "Cannot proceed"),
                sMessage, POMessagebox.MessageImage.Information,
                POMessagebox.MessageButton.OK, "").HandleShowModalDarkenParent();
       }

       // Clearing the guard and the batch command last re-enables input only after the file list
       // and viewer have been updated.
       m_bBlockInputs = false;
       m_BatchCommand = MainCommands.none;
     }));
    }

    #endregion delegates

    #endregion

    #region ImageOverlayAction

    /// <summary>
    /// Overlay start does not call InitLiveAction here. The panel receives both the editor and the
    /// processor itself.
    /// </summary>
    private void handleStartImageOverlayAction(MainCommands command)
    {
      if (m_ActualImageProcessor == null)
        return;

      HandleGCCollect();

      if (m_ImageOverlayEditor == null)
        m_ImageOverlayEditor = new CImageOverlayEditor(mainView, mainView);

      mainScrollViewer.inputEventListener = m_ImageOverlayEditor;
      mainView.outputEventListener = m_ImageOverlayEditor;
      mainView.InvalidateVisual();

      using (PO_CommandParamInfoObject commandInfo = m_ActualImageProcessor.getLiveActionParamInfos((ulong)command))
      {
        mainToolMenu.getItem(command).startPanelHandler_Overlay(command, commandInfo, m_ImageOverlayEditor, m_ActualImageProcessor);
      }
    }

    #region delegates

    /// <summary>
    /// Overlay end follows the single-effects sequence: the live action ends before EndInit, and
    /// the error code is shown after the try block.
    /// </summary>
    public void handleImageOverlayEndAction(bool bBreak, bool bUpdateImages)
    {
      int nErrorCode = 0;

      HandleDarkenEffect(true);
      try
      {
        if (m_ActualImageProcessor != null)
          m_ActualImageProcessor.EndLiveAction(false);

        if (m_ImageOverlayEditor != null)
        {
          nErrorCode = m_ImageOverlayEditor.EndInit(bBreak);
          m_ImageOverlayEditor = null;
        }
      }
      catch (Exception ex)
      {
        log.Exception(ex);
      }

      HandleShowError(nErrorCode);

      HandleDarkenEffect(false);

      HandleCheckMode(MainCommands.none);

      m_lastActionCommand = MainCommands.none;
      mainScrollViewer.inputEventListener = mainView;
      mainView.outputEventListener = null;
      mainView.InvalidateVisual();

      if (bUpdateImages)
        updateImages(true, true, true);

      if (!bBreak)
      {
        mainToolMenu.closeAllActions(true);
      }
    }

    /// <summary>
    /// Marshals the overlay end onto the UI thread and waits for it to finish.
    /// </summary>
    public void onEndImageOverlayAction(bool bBreak, bool bUpdateImages)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
      delegate ()
      {
        handleImageOverlayEndAction(bBreak, bUpdateImages);
      }
      ));
    }

    #endregion delegates

    #endregion

    #region ImageAgeAction

    /// <summary>
    /// Image age records the command as both the active and the last action, then starts a live
    /// action on the processor before building the editor.
    /// </summary>
    private void handleStartImageAgeLiveAction(MainCommands command)
    {
      if (m_ActualImageProcessor == null)
        return;

      m_ActualLiveActionCommand = command;
      m_lastActionCommand = m_ActualLiveActionCommand;

      HandleGCCollect();

      m_ActualImageProcessor.InitLiveAction((ulong)command, (uint)Process.GetCurrentProcess().Id, 0);

      if (m_ImageAgeEditor == null)
        m_ImageAgeEditor = new CImageAgeEditor(mainView, mainView);

      mainScrollViewer.inputEventListener = m_ImageAgeEditor;
      mainView.outputEventListener = m_ImageAgeEditor;
      mainView.InvalidateVisual();

      using (var commandInfo = m_ActualImageProcessor.getLiveActionParamInfos((ulong)command))
      {
        // The age panel receives the parameter info, the editor and the selected image URI. The
        // command itself is not passed.
        mainToolMenu.getItem(command).startPanelHandler_ImageAge(commandInfo, m_ImageAgeEditor, m_SelectedImageUri);
      }
    }

    #region delegates

    /// <summary>
    /// Image age end uses the same sequence as overlay end: it ends the live action, finishes the
    /// editor, shows any error and restores the default listeners.
    /// </summary>
    public void handleImageAgeEndAction(bool bBreak, bool bUpdateImages)
    {
      int nErrorCode = 0;

      HandleDarkenEffect(true);
      try
      {
        if (m_ActualImageProcessor != null)
          m_ActualImageProcessor.EndLiveAction(false);

        if (m_ImageAgeEditor != null)
        {
          nErrorCode = m_ImageAgeEditor.EndInit(bBreak);
          m_ImageAgeEditor = null;
        }
      }
      catch (Exception ex)
      {
        log.Exception(ex);
      }

      HandleShowError(nErrorCode);

      HandleDarkenEffect(false);

      HandleCheckMode(MainCommands.none);

      m_lastActionCommand = MainCommands.none;
      mainScrollViewer.inputEventListener = mainView;
      mainView.outputEventListener = null;
      mainView.InvalidateVisual();

      if (bUpdateImages)
        updateImages(true, true, true);

      if (!bBreak)
      {
        mainToolMenu.closeAllActions(true);
      }
    }

    /// <summary>
    /// Marshals the image age end onto the UI thread and waits for it to finish.
    /// </summary>
    public void onEndImageAgeAction(bool bBreak, bool bUpdateImages)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
      delegate ()
      {
        handleImageAgeEndAction(bBreak, bUpdateImages);
      }
      ));
    }

    #endregion delegates

    #endregion

    /// <summary>
    /// Returns null both when the app returns no preview and when the returned object reports
    /// itself invalid, so callers only need a null check.
    /// </summary>
    public PO_ImageProcessorObject LoadEditImagePreviewMaxSize(Uri uri, int nMaxSize)
    {
      PO_ImageProcessorObject ipo = PoApp.Instance.POSAPP_LoadEditImagePreview(uri, nMaxSize);
      if (ipo == null || !ipo.IsValid())
        return null;

      return ipo;
    }


    #region ImageFrameAction

    /// <summary>
    /// Frame start mirrors overlay start and passes the processor to the frame panel along with the
    /// editor.
    /// </summary>
    private void handleStartImageFrameLiveAction(MainCommands command)
    {
      if (m_ActualImageProcessor == null)
        return;

      HandleGCCollect();

      if (m_ImageFrameEditor == null)
        m_ImageFrameEditor = new CImageFrameEditor(mainView, mainView);

      mainScrollViewer.inputEventListener = m_ImageFrameEditor;
      mainView.outputEventListener = m_ImageFrameEditor;
      mainView.InvalidateVisual();

      using (PO_CommandParamInfoObject commandInfo = m_ActualImageProcessor.getLiveActionParamInfos((ulong)command))
      {
        mainToolMenu.getItem(command).startPanelHandler_ImageFrame(command, commandInfo, m_ImageFrameEditor, m_ActualImageProcessor);
      }
    }
    #region delegates

    /// <summary>
    /// Frame end mirrors overlay end: it ends the live action first, shows EndInit's error code
    /// afterwards and closes all actions when not broken off.
    /// </summary>
    public void handleImageFrameEndAction(bool bBreak, bool bUpdateImages)
    {
      int nErrorCode = 0;

      HandleDarkenEffect(true);
      try
      {
        if (m_ActualImageProcessor != null)
          m_ActualImageProcessor.EndLiveAction(false);

        if (m_ImageFrameEditor != null)
        {
          nErrorCode = m_ImageFrameEditor.EndInit(bBreak);
          m_ImageFrameEditor = null;
        }
      }
      catch (Exception ex)
      {
        log.Exception(ex);
      }

      HandleShowError(nErrorCode);

      HandleDarkenEffect(false);

      HandleCheckMode(MainCommands.none);

      m_lastActionCommand = MainCommands.none;
      mainScrollViewer.inputEventListener = mainView;
      mainView.outputEventListener = null;
      mainView.InvalidateVisual();

      if (bUpdateImages)
        updateImages(true, true, true);

      if (!bBreak)
      {
        mainToolMenu.closeAllActions(true);
      }
    }

    // From Delegate
    public void onEndImageFrameAction(bool bBreak, bool bUpdateImages)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
      delegate ()
      {
        handleImageFrameEndAction(bBreak, bUpdateImages);
      }
      ));
    }

    #endregion delegates

    #endregion

    #region FurtherActionLive
   
    /// <summary>
    /// The editor is built and wired only when InitLiveAction returns zero or more. On failure the
    /// command is still recorded as active and last, but no editor is set up.
    /// </summary>
    private void handleStartSwirlLiveAction(MainCommands command)
    {
      if (m_ActualImageProcessor == null)
        return;

      m_ActualLiveActionCommand = command;
      m_lastActionCommand = m_ActualLiveActionCommand;

      HandleGCCollect();

      if (m_ActualImageProcessor.InitLiveAction((ulong)command, (uint)Process.GetCurrentProcess().Id, 0) >= 0)
      {
        // One resizable editor field is shared by swirl, implode and wave. A reused instance keeps
        // the help ID it was constructed with.
        if (m_ResizableImageEditor == null)
          m_ResizableImageEditor = new CResizableImageEditor(mainView, mainView, Photooptimizer.classes.Globals.HelpIDSwirl, Photooptimizer.classes.Globals.PictureIdLive, viemodedarkenrect);

        m_ResizableImageEditor.Init();
        mainScrollViewer.inputEventListener = m_ResizableImageEditor;
        mainView.outputEventListener = m_ResizableImageEditor;
        mainView.InvalidateVisual();

        using (PO_CommandParamInfoObject commandInfo = m_ActualImageProcessor.getLiveActionParamInfos((ulong)command))
        {
          mainToolMenu.getItem(command).startPanelHandler_LiveResizing(command, commandInfo, m_ResizableImageEditor);
        }
      }
    }

    /// <summary>
    /// Implode uses the same sequence as swirl, with the implode help ID used only when a new
    /// editor is created.
    /// </summary>
    private void handleStartImplodeLiveAction(MainCommands command)
    {
      if (m_ActualImageProcessor == null)
        return;

      m_ActualLiveActionCommand = command;
      m_lastActionCommand = m_ActualLiveActionCommand;

      HandleGCCollect();

      if (m_ActualImageProcessor.InitLiveAction((ulong)command, (uint)Process.GetCurrentProcess().Id, 0) >= 0)
      {
        if (m_ResizableImageEditor == null)
          m_ResizableImageEditor = new CResizableImageEditor(mainView, mainView, Photooptimizer.classes.Globals.HelpIDImplode, Photooptimizer.classes.Globals.PictureIdLive, viemodedarkenrect);

        m_ResizableImageEditor.Init();
        mainScrollViewer.inputEventListener = m_ResizableImageEditor;
        mainView.outputEventListener = m_ResizableImageEditor;
        mainView.InvalidateVisual();

        using (PO_CommandParamInfoObject commandInfo = m_ActualImageProcessor.getLiveActionParamInfos((ulong)command))
        {
          mainToolMenu.getItem(command).startPanelHandler_LiveResizing(command, commandInfo, m_ResizableImageEditor);
        }
      }
    }

    /// <summary>
    /// Wave follows the swirl sequence, but it sets up the editor and panel regardless of
    /// InitLiveAction's return value.
    /// </summary>
    private void handleStartWaveLiveAction(MainCommands command)
    {
      if (m_ActualImageProcessor == null)
        return;

      m_ActualLiveActionCommand = command;
      m_lastActionCommand = m_ActualLiveActionCommand;

      HandleGCCollect();

      m_ActualImageProcessor.InitLiveAction((ulong)command, (uint)Process.GetCurrentProcess().Id, 0);

      if (m_ResizableImageEditor == null)
        m_ResizableImageEditor = new CResizableImageEditor(mainView, mainView, Photooptimizer.classes.Globals.HelpIDWave, Photooptimizer.classes.Globals.PictureIdLive, viemodedarkenrect);

      m_ResizableImageEditor.Init();
      mainScrollViewer.inputEventListener = m_ResizableImageEditor;
      mainView.outputEventListener = m_ResizableImageEditor;
      mainView.InvalidateVisual();

      using (PO_CommandParamInfoObject commandInfo = m_ActualImageProcessor.getLiveActionParamInfos((ulong)command))
      {
        mainToolMenu.getItem(command).startPanelHandler_LiveResizing(command, commandInfo, m_ResizableImageEditor);
      }
    }
    #endregion  
  }
}

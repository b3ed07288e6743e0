/*
 * Maps main-menu commands to tool modes and starts the editor or handler for each mode. It also
 * drives the progress indicators and the darkening overlay shown while work runs. HandleCheckMode
 * picks a toolModes value from the command and returns early for in-place commands. Otherwise it
 * stores the value in m_nToolMode and branches on it: the rotate, free-rotate, perspective, cut
 * and text modes reuse or create an editor object and route scroll-viewer input and view output to
 * it, while the other modes hand off to a dedicated start method. The progress methods pair
 * BeginInit and EndInit on FilesListBox through m_bFileListBoxBeginInitCalled. The three
 * EndlessProgress methods run one image-processor call on a separate STA thread and pump UI events
 * until it finishes.
 */
using System;
using System.Runtime;
using System.Windows;
using System.Threading;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using Xceed.Wpf.Toolkit;
using Peru;
using Common;
using Ash_Lang2.Interop;
using Photooptimizer.classes;
using Photooptimizer.Controls;
using Photooptimizer.Interop.classes;
using Photooptimizer.Dialogs;
using Photooptimizer.ToolMenuPanels;
using Common.Logging;

namespace Photooptimizer
{
    public partial class MainWindow : Window, IMainWindow, IFileListInfoProvider, 
  IRotationActionHandler, INotifyPropertyChanged
  {
        /// <summary>
        /// Returns false only when the user answers No to an "already applied" warning, or when
        /// image_age or image_frame arrive with no m_ActualImageProcessor. Every other path returns
        /// true, including one where an exception was caught and logged. For example, image_age
        /// with a null processor sets bReturn to false but still stores tm_normal and runs the
        /// reset branch at the end before returning false.
        /// </summary>
        public bool HandleCheckMode(MainCommands command)
        {

            // tm_normal is the fallback. Any unlisted command, a declined confirmation, or
            // watermark or image_overlay with no processor leaves this value, so the final else
            // branch resets the listeners.
            toolModes nNewMode = toolModes.tm_normal;

            bool bReturn = true;

            try
            {
                switch (command)
                {
                    // ------------ INPLACE ACTIONS -----------------------
                    // The mode stays as it is.
                    case MainCommands.unchange:
                    // Every command in this group sets tm_unchanged, which makes the method return
                    // before m_nToolMode is assigned, so the current mode and editors are left as
                    // they are.
                    case MainCommands.brightness_incr:
                    case MainCommands.brightness_decr:
                    case MainCommands.contrast_incr:
                    case MainCommands.contrast_decr:
                    case MainCommands.autocolor:
                    case MainCommands.auto_contrast:
                    case MainCommands.auto_saturation:
                    case MainCommands.invert:
                    case MainCommands.grayScale:
                    case MainCommands.sepia:
                    case MainCommands.no_redeye:
                        nNewMode = toolModes.tm_unchanged;
                        break;

                    case MainCommands.thresholdadaptive:
                    case MainCommands.despeckle:
                    case MainCommands.shade:
                    case MainCommands.solarize:
                    case MainCommands.edge:
                    case MainCommands.color_correction:
                    case MainCommands.bright_contr:
                    case MainCommands.gamma:
                    case MainCommands.hue_sat_light:
                    case MainCommands.blur:
                    case MainCommands.blurss1:
                    case MainCommands.blurss2:
                    case MainCommands.blueshift:
                    case MainCommands.charcoal:
                    case MainCommands.monochrome:
                    case MainCommands.oilpaint:
                    case MainCommands.vignetting:
                    case MainCommands.sharp:
                    case MainCommands.smooth:
                    case MainCommands.emboss:
                    case MainCommands.sketch:
                    case MainCommands.posterize:
                    case MainCommands.sharpen:
                    case MainCommands.sharpenadaptive:
                    case MainCommands.bluradaptive:
                    case MainCommands.blurmotion:
                    case MainCommands.spread:
                    case MainCommands.median:
                    case MainCommands.threshold:
                        // These commands all share tm_LiveAction and end in handleStartLiveAction,
                        // which receives the original command to tell them apart.
                        nNewMode = toolModes.tm_LiveAction;
                        break;

                    case MainCommands.light_curves:
                        // Light curves get a mode of their own and are started through
                        // handleLightCurvesAction.
                        nNewMode = toolModes.tm_LightCurves;
                        break;

                    // ------------------ BACKGROUND COMMANDS ---------------------
                    // These actions start processes in background.
                    // The user has to accept or cancel the changes by using the bottom buttons.
                    case MainCommands.rotate:
                        // Rotate, cut, free rotate (alignhorizont), perspective and text each get
                        // their own mode, and each of these modes later wires up a dedicated
                        // editor object.
                        nNewMode = toolModes.tm_rotate;
                        break;

                    case MainCommands.cut:
                        nNewMode = toolModes.tm_cut;
                        break;

                    case MainCommands.alignhorizont:
                        nNewMode = toolModes.tm_freeRotate;
                        break;

                    case MainCommands.perspective:
                        nNewMode = toolModes.tm_perspective;
                        break;

                    case MainCommands.mix_rotate_mirror:
                    case MainCommands.mix_color:
                    case MainCommands.mix_noise:
                        // All three mix commands share tm_mixAction; HandleMixAction is given the
                        // command to tell them apart.
                        nNewMode = toolModes.tm_mixAction;
                        break;

                    case MainCommands.resize:
                        nNewMode = toolModes.tm_resize;
                        break;

                    case MainCommands.text:
                        nNewMode = toolModes.tm_text;
                        break;

                    case MainCommands.watermark:
                        // With no image processor this case changes nothing, so nNewMode stays
                        // tm_normal and bReturn stays true. Unlike image_age and image_frame, it
                        // does not report false.
                        if (m_ActualImageProcessor != null)
                        {
                            // Handle existing watermark images, show confirmation message
                            if (m_ActualImageProcessor.HasAlreadyEffect((ulong)command))
                            {
                                string sConfirmationText = Lang._("Photooptimizer.Mainwindow.WatermarkDone.Message",
                                    "The watermark effect has already been applied to the current image. \n\nContinue anyway?");

                                POMessagebox watermarkConfirm = new POMessagebox(

                                    Lang._("Photooptimizer.Mainwindow.WatermarkDone.Caption", "Warning"),

                                    sConfirmationText,

                                    POMessagebox.MessageImage.Warning,

                                    POMessagebox.MessageButton.YesNo,
                                    
                                    String.Empty
                                );

                                // A false result from the modal dialog is treated as the No
                                // answer.
                                if (!watermarkConfirm.HandleShowModalDarkenParent())
                                {
                                    // Before leaving the case, the active tool-menu actions are
                                    // closed, with true passed on to closeAllActions.
                                    bReturn = false;
                                    // The user has clicked NO, so cancel the settings
                                    // from the current action (deselect button)
                                    CloseAllToolMenuActions(true);
                                    // This break leaves the whole switch with nNewMode still
                                    // tm_normal. The code after the switch therefore still sets
                                    // m_nToolMode to tm_normal and runs the reset branch before
                                    // returning false.
                                    break; /* User desired not to continue after all */
                                }
                            }

                            nNewMode = toolModes.tm_watermarkWindow;
                        }
                        break;

                    case MainCommands.image_overlay:
                        // The same confirm-or-cancel pattern as the watermark case. A null
                        // processor again leaves tm_normal with bReturn true.
                        if (m_ActualImageProcessor != null)
                        {
                            // Image overlays could have been added, so check this
                            if (m_ActualImageProcessor.HasAlreadyEffect((ulong)command))
                            {
                                string sConfirmationText = Lang._("Photooptimizer.Mainwindow.OverlayDone.Message", "The overlay effect has already been applied to the current image.\n\nContinue anyway?");

                                POMessagebox overlayConfirm = new POMessagebox(
                                    
                                    Lang._("Photooptimizer.Mainwindow.OverlayDone.Caption", "Warning"),

                                    sConfirmationText,

                                    POMessagebox.MessageImage.Warning,

                                    POMessagebox.MessageButton.YesNo,
                                    
                                    String.Empty
                                );

                                if (!overlayConfirm.HandleShowModalDarkenParent())
                                {
                                    bReturn = false;
                                    // The user has clicked NO, so cancel the settings
                                    // from the current action (deselect button)
                                    CloseAllToolMenuActions(true);
                                    break; /* User desired not to continue after all */
                                }
                            }
                            
                            nNewMode = toolModes.tm_imageOverlayWindow;
                        }
                        break;

                    case MainCommands.filter_pelmerel:
                    case MainCommands.filter_user:
                        // The filter commands open the single-image effects window unless several
                        // images are selected, in which case the multi-image window is used.
                        nNewMode = ((m_bMultipleImagesSelected == false) ?
                            toolModes.tm_imageEffectsWindow1 :
                            toolModes.tm_multiImageEffectsWindow);
                        break;

                    case MainCommands.image_age:

                        // Same confirmation flow as watermark, but a missing processor is reported
                        // to the caller as false here.
                        if (m_ActualImageProcessor != null)
                        {
                            // Handle existing image ages
                            if (m_ActualImageProcessor.HasAlreadyEffect((ulong)command))
                            {
                                string sConfirmationText = Lang._("Photooptimizer.Mainwindow.ImageAgeDone.Message",
                                    "The image age effect has " +
                        "already been applied to the current image.\n\nContinue anyway?");
                                  

                                POMessagebox imageAgeConfirm = new POMessagebox(
                                    
                                    Lang._("Photooptimizer.Mainwindow.ImageAgeDone.Caption", "Warning"),
                                    
                                    sConfirmationText,
                                    
                                    POMessagebox.MessageImage.Warning,
                                    
                                    POMessagebox.MessageButton.YesNo,
                                    
                                    String.Empty
                                );

                                if (!imageAgeConfirm.HandleShowModalDarkenParent())
                                {
                                    bReturn = false;
                                    // The user has clicked NO, so cancel the settings
                                    // from the current action (deselect button)
                                    CloseAllToolMenuActions(true);
                                    break; /* User desired not to continue after all */
                                }
                            }

                            nNewMode = toolModes.tm_imageAgeWindow;
                        }
                        else
                        {
                            // With no processor, nNewMode stays tm_normal, so the mode is still
                            // overwritten and the reset branch still runs.
                            bReturn = false;
                        }
                        break;

                    case MainCommands.image_frame:
                        if (m_ActualImageProcessor != null)
                        {
                            // Image frames could have been added
                            if (m_ActualImageProcessor.HasAlreadyEffect((ulong)command))
                            {
                                string sConfirmationText = Lang._("Photooptimizer.Mainwindow.ImageFrameDone.Message"
                                  , "The frame effect has already been applied to the current image.\n\nContinue anyway?");
                                   
                                POMessagebox imageFrameConfirm = new POMessagebox(
                                    
                                    Lang._("Photooptimizer.Mainwindow.ImageFrameDone.Caption"
                                      , "Warning"),
                                    
                                    sConfirmationText,
                                    
                                    POMessagebox.MessageImage.Warning,
                                    
                                    POMessagebox.MessageButton.YesNo,
                                    
                                    String.Empty
                                );

                                if (!imageFrameConfirm.HandleShowModalDarkenParent())
                                {
                                    bReturn = false;
                                    // The user has clicked NO, so cancel the settings
                                    // from the current action (deselect button)
                                    CloseAllToolMenuActions(true);
                                    break; /* User desired not to continue after all */
                                }
                            }
                            nNewMode = toolModes.tm_imageFrameWindow;
                        }
                        else
                        {
                            bReturn = false;
                        }
                        break;

                    case MainCommands.red_eye:
                        nNewMode = toolModes.tm_redEye;
                        break;

                    case MainCommands.shear:
                        nNewMode = toolModes.tm_shear;
                        break;

                    case MainCommands.implode:
                        nNewMode = toolModes.tm_implode;
                        break;

                    case MainCommands.swirl:
                        nNewMode = toolModes.tm_swirl;
                        break;


                    case MainCommands.wave:
                        nNewMode = toolModes.tm_wave;
                        break;

                    case MainCommands.bleaching_tooth:
                        nNewMode = toolModes.tm_Bleaching;
                        break;

                    case MainCommands.clonearea:
                        nNewMode = toolModes.tm_CloneArea;
                        break;

                    case MainCommands.removespot:
                        nNewMode = toolModes.tm_RemoveSpot;
                        break;

                    // An unlisted command keeps tm_normal and is not rejected, so it resets the
                    // view listeners and returns true.
                    default:
                        break;
                }

                // In-place commands leave here, so m_nToolMode and the event listeners keep
                // whatever the previous tool set.
                if (nNewMode == toolModes.tm_unchanged)
                {
                    return bReturn;
                }
                // The mode is stored before any start method runs, so those methods and any event
                // they raise already see the new mode.
                m_nToolMode = nNewMode;

                if (m_nToolMode == toolModes.tm_freeRotate)
                {
                    // The editor branches share one sequence: send zoom_fit to the view, call
                    // HandleGCCollect, prepare the editor, switch the listeners, then redraw.
                    mainView.handleMoveCommand(MainCommands.zoom_fit, false);
                    HandleGCCollect();

                    // The editor is created on first use and reused afterwards. Init runs on every
                    // entry so the reused instance starts fresh each time.
                    if (m_HorizontalAlignEditor == null)
                        m_HorizontalAlignEditor = new CHorizontalAlignEditor(mainView, mainView);
                    m_HorizontalAlignEditor.Init();

                    // The scroll viewer's input and the view's output both go to the editor,
                    // replacing whatever the previous mode had installed. The fallback branch
                    // below undoes this.
                    mainScrollViewer.inputEventListener = m_HorizontalAlignEditor;
                    mainView.outputEventListener = m_HorizontalAlignEditor;

                    mainView.InvalidateVisual();

                    // The menu item is looked up by the same command and checked for null before
                    // its panel handler is started.
                    menuItemMain item1 = mainToolMenu.getItem(command);
                    if (item1 != null)
                        // Set the panel handler for this tool
                        item1.startPanelHandler();
                }
                else if (m_nToolMode == toolModes.tm_perspective)
                {
                    mainView.handleMoveCommand(MainCommands.zoom_fit, false);
                    HandleGCCollect();

                    if (m_PerspectiveEditor == null)
                        m_PerspectiveEditor = new CPerspectiveEditor(mainView, mainView);
                    m_PerspectiveEditor.Init();

                    mainScrollViewer.inputEventListener = m_PerspectiveEditor;
                    mainView.outputEventListener = m_PerspectiveEditor;

                    mainView.InvalidateVisual();

                    // For perspective, the menu item for the command has its perspective-specific
                    // panel handler started.
                    mainToolMenu.getItem(command).startPanelHandler_Perspective();
                }
                else if (m_nToolMode == toolModes.tm_shear)
                {
                    // Shear, wave, swirl and implode each go straight to their own start method
                    // without the zoom and listener setup used by the editor modes.
                    handleStartShearLiveAction(command);
                }
                else if (m_nToolMode == toolModes.tm_wave)
                {
                    handleStartWaveLiveAction(command);
                }
                else if (m_nToolMode == toolModes.tm_swirl)
                {
                    handleStartSwirlLiveAction(command);
                }
                else if (m_nToolMode == toolModes.tm_implode)
                {
                    handleStartImplodeLiveAction(command);
                }
                else if (m_nToolMode == toolModes.tm_mixAction)
                {
                    HandleMixAction(command);
                }
                else if (m_nToolMode == toolModes.tm_resize)
                {
                    // Resize is started without the command, unlike most other handlers here.
                    HandleResize();
                }
                else if (m_nToolMode == toolModes.tm_rotate)
                {
                    mainView.handleMoveCommand(MainCommands.zoom_fit, false);
                    HandleGCCollect();

                    if (m_RotateEditor == null)
                        m_RotateEditor = new CRotateEditor(mainView, mainView, this);
                    m_RotateEditor.Init();

                    mainScrollViewer.inputEventListener = m_RotateEditor;
                    mainView.outputEventListener = m_RotateEditor;

                    mainView.InvalidateVisual();

                    menuItemMain item = mainToolMenu.getItem(command);
                    // The menu item gets the rotate editor as its rotation handler. Its sub-menu
                    // panel is cast to RotatePanel and kept in m_RotatePanel. If the panel is
                    // another type, the cast throws and the exception is caught and logged below.
                    item.setRotationActionHandler(m_RotateEditor);
                    m_RotatePanel = (RotatePanel)item.getSubMenuPanel();
                }
                else if (m_nToolMode == toolModes.tm_cut)
                {
                    mainView.handleMoveCommand(MainCommands.zoom_fit, false);
                    HandleGCCollect();

                    if (m_CutEditor == null)
                        m_CutEditor = new CCutEditor(mainView, mainView);
                    m_CutEditor.Init();

                    mainScrollViewer.inputEventListener = m_CutEditor;
                    mainView.outputEventListener = m_CutEditor;

                    mainView.InvalidateVisual();

                    // The cut editor becomes the menu item's cutting handler so the panel controls
                    // can act on it.
                    mainToolMenu.getItem(command).setCuttingActionHandler(m_CutEditor);
                }
                else if (m_nToolMode == toolModes.tm_Bleaching)
                {
                    // Bleaching is Live Action, but handled in a special way
                    handleStartBleachingAction(command);
                }
                else if (m_nToolMode == toolModes.tm_CloneArea)
                {
                    // CloneArea is Live Action, but handled in a special way
                    handleStartCloneAreaAction(command);
                }
                else if (m_nToolMode == toolModes.tm_RemoveSpot)
                {
                    // RemoveSpot is Live Action, but handled in a special way
                    handleStartRemoveSpotAction(command);
                }
                else if (m_nToolMode == toolModes.tm_redEye)
                {
                    // Red-eye and watermark start without the command being passed on.
                    handleStartRedEyeAction();
                }
                else if (m_nToolMode == toolModes.tm_watermarkWindow)
                {
                    handleStartWatermarkAction();
                }
                else if (m_nToolMode == toolModes.tm_text)
                {
                    mainView.handleMoveCommand(MainCommands.zoom_fit, false);
                    HandleGCCollect();

                    // The text editor follows the same create-once, Init-each-time rule as the
                    // other editors.
                    if (m_TextEditor == null)
                        m_TextEditor = new CTextEditor(mainView, mainView);
                    m_TextEditor.Init();

                    mainScrollViewer.inputEventListener = m_TextEditor;
                    mainView.outputEventListener = m_TextEditor;

                    mainView.InvalidateVisual();

                    // Create textControl
                    handleStartTextAction();

                    // The text panel handler starts only after the text action has been set up,
                    // which happens after the listeners are switched.
                    mainToolMenu.getItem(command).startPanelHandler_Text();
                }
                else if (m_nToolMode == toolModes.tm_imageAgeWindow)
                {
                    // Image age, overlay, effects and frame windows each hand the command to their
                    // own start method.
                    handleStartImageAgeLiveAction(command);
                }
                else if (m_nToolMode == toolModes.tm_imageOverlayWindow)
                {
                    handleStartImageOverlayAction(command);
                }
                else if (m_nToolMode == toolModes.tm_imageEffectsWindow1)
                {
                    handleStartSingleImageEffectsAction(command);
                }
                else if (m_nToolMode == toolModes.tm_multiImageEffectsWindow)
                {
                    handleStartMultiImageEffectsAction(command);
                }
                else if (m_nToolMode == toolModes.tm_imageFrameWindow)
                {
                    handleStartImageFrameLiveAction(command);
                }
                else if (m_nToolMode == toolModes.tm_LiveAction)
                {
                    // This is the default live command
                    handleStartLiveAction(command);
                }
                else if (m_nToolMode == toolModes.tm_LightCurves)
                {
                    handleLightCurvesAction(command);
                }
                else
                {
                    // Reached for tm_normal. It removes darkening, hands input back to mainView,
                    // clears the output listener so no editor draws on the view, then redraws.
                    HandleDarkenEffect(false); // In case it was switched on
                    mainScrollViewer.inputEventListener = mainView;
                    mainView.outputEventListener = null;
                    mainView.InvalidateVisual();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. bReturn keeps its value from the switch,
                // so the caller usually still sees true.
                log.Exception(ex);
                
            }
            return bReturn;
        }

        /// <summary>
        /// A thin wrapper that passes the flag through to mainToolMenu.closeAllActions.
        /// </summary>
        private void CloseAllToolMenuActions(bool bUpdateImages)
        {
            mainToolMenu.closeAllActions(bUpdateImages);
        }

        /// <summary>
        /// Returns null until m_MenuItemData is set; after that, the binding comes from the menu
        /// item data for the command.
        /// </summary>
        public Binding getBindingFromCommand(MainCommands command)
        {
            if (m_MenuItemData == null)
            {
                return null;
            }
            return m_MenuItemData.getBindingFromCommand(command);
        }

        /// <summary>
        /// Same null rule as getBindingFromCommand: no menu item data means no binding.
        /// </summary>
        public Binding GetStartScreenVisibilityBinding()
        {
            if (m_MenuItemData == null)
            {
                return null;
            }
            return m_MenuItemData.GetStartScreenVisibilityBinding();
        }

        #region Storyboard Handlers

        /// <summary>
        /// This completion handler does nothing.
        /// </summary>
        private void sb_Completed(object sender, EventArgs e)
        {
        }

        #endregion

        #region Animation Handler

        private void progressAbortIndicator_MouseDown(object sender, MouseButtonEventArgs e)
{
   
  // Clicking the abort indicator calls AbortBatchProcessing.
  AbortBatchProcessing();
}

private
void mainPictureProgressIndicator_MouseEnter(object sender, MouseEventArgs e)
{
  // Hovering over the main picture's progress indicator plays the storyboard that shows the abort
  // control, and leaving it plays the one that hides it.
  BeginStoryboard((Storyboard)Resources["showProgressAbortIndicator"]);
}

private
void mainPictureProgressIndicator_MouseLeave(object sender, MouseEventArgs e)
{
  BeginStoryboard((Storyboard)Resources["hideProgressAbortIndicator"]);
}

private
void FileListBoxProgressIndicator_MouseDown(object sender, MouseButtonEventArgs e)
{
  // Clicking does nothing until m_fileListBox exists.
  if (m_fileListBox == null)
  {
    return;
  }
  // Stop loading after the actual picture
  m_fileListBox.BreakLoading();
}

private
void FileListBoxProgressIndicator_MouseEnter(object sender, MouseEventArgs e)
{
  // The same show and hide pattern for the file list's indicator, using its own storyboard keys
  // with the "2" suffix.
  BeginStoryboard((Storyboard)Resources["showProgressAbortIndicator2"]);
}

private
void FileListBoxProgressIndicator_MouseLeave(object sender, MouseEventArgs e)
{
  BeginStoryboard((Storyboard)Resources["hideProgressAbortIndicator2"]);
}
#endregion

/// <summary>
/// Unlike ShowMainProgress, the darkening is set directly from the argument. The mode is always
/// none, so the main picture progress bar is collapsed and the storyboard path, not the circle, is
/// used.
/// </summary>
public void ShowDialogProgress(bool bProgressVisible, bool bDarkenEffect)
{

  HandleDarkenEffect(bDarkenEffect);

  handleProgressVisibility(ProgressBarMode.none); // for mainPictureProgressBar

  handleProgressStoryboards(bProgressVisible, ProgressBarMode.none);


}

#region IProgressHandler


/// <summary>
/// Shows or hides the main progress display. Darkening is turned on only when progress starts while
/// several images are selected; hiding lifts it unless the caller manages it (bAllowDisableDarkenEffekt false).
/// </summary>
public void ShowMainProgress(
  bool bProgressVisible, 
  ProgressBarMode mode, 
  bool bAllowDisableDarkenEffekt = true)
{
	
	// Layout for the chosen mode is applied first, before any darkening change or storyboard.
	handleProgressVisibility(mode);
    // When none of the conditions match, darkening is left alone. For example, showing progress
    // with one image selected does not darken, and hiding with bAllowDisableDarkenEffekt false
    // keeps any darkening already on.
    if (bProgressVisible && m_bMultipleImagesSelected)
    {
      HandleDarkenEffect(true);
	  
    }
    else if (!bProgressVisible && bAllowDisableDarkenEffekt && m_bBlockClosing)
    {
      HandleDarkenEffect(false);
    }
  

  // The storyboards or circle bar are started or stopped last, after layout and darkening.
  handleProgressStoryboards(bProgressVisible, mode);
}

private
void handleProgressStoryboards(bool bProgressVisible, ProgressBarMode mode)
{
  if (bProgressVisible)
  {

      // The flag under the lock makes BeginInit run once even if progress is shown twice in a row.
      // EndInit runs only when BeginInit did, so two shows and one hide give one BeginInit and one
      // EndInit.
      lock(FilesListBox)
      {
          if (m_bFileListBoxBeginInitCalled == false)
          {
              FilesListBox.BeginInit();
          }
          m_bFileListBoxBeginInitCalled = true;
      }
      if (mode == ProgressBarMode.circle)
      {
          // Prepare circleProgressBar
          m_nBatchProcessingOptimizingLevel = -1;
          // The circle bar is primed with the file list's selected count and a zero progress
          // before it is made visible.
          circleProgressBar.setSelectedImageCount(m_fileListBox.GetSelectedCount());
          circleProgressBar.setNewProgress(0);
          circleProgressBar.Percentage = 0;
          // Feedback on the circle bar is allowed only when the batch command is autooptimize.
          circleProgressBar.FeedbackAllowed(m_BatchCommand == MainCommands.autooptimize);
          circleProgressBar.Visibility = Visibility.Visible;
      }
      else
      {
          // Every mode other than circle uses the start and show storyboards instead of the circle
          // bar.
          BeginStoryboard((Storyboard)Resources["startProgressIndicator"]);
          BeginStoryboard((Storyboard)Resources["ShowMainProgressIndicator"]);
      }

  }
  else
  {

      lock(FilesListBox)
      {
          // EndInit is skipped when no matching BeginInit was recorded. The flag is cleared either
          // way.
          if (m_bFileListBoxBeginInitCalled)
          {
              FilesListBox.EndInit();
          }
          m_bFileListBoxBeginInitCalled = false;
      }
      if (mode == ProgressBarMode.circle)
      {
          // Finished circleProgressBar
          circleProgressBar.Completed(true, m_nBatchProcessingOptimizingLevel);
      }
      else
      {
          BeginStoryboard((Storyboard)Resources["HideMainProgressIndicator"]);
          BeginStoryboard((Storyboard)Resources["endProgressIndicator"]);
      }

  }
}

private
void handleProgressVisibility(ProgressBarMode mode)
{

  // Only normal and none change the layout; any other mode, such as circle, leaves the indicator
  // as it is.
  if (mode == ProgressBarMode.normal)
  {

    mainPictureProgressBar.Visibility = Visibility.Visible;

    // In normal mode the indicator moves to the top with a 25-unit top margin and becomes
    // clickable with a hand cursor.
    mainViewProgressIndicator.VerticalAlignment =
      System.Windows.VerticalAlignment.Top;
    mainViewProgressIndicator.Margin = new Thickness(0, 25, 0, 0);

    mainPictureProgressIndicator.IsHitTestVisible = true;
    mainPictureProgressIndicator.Cursor = Cursors.Hand;

    mainPictureProgressIndicator.UpdateLayout();
  }
  else if (mode == ProgressBarMode.none)
  {

    // In none mode the bar is collapsed and the indicator is centred with no margin.
    mainPictureProgressBar.Visibility = Visibility.Collapsed;

    mainViewProgressIndicator.VerticalAlignment =
      System.Windows.VerticalAlignment.Center;
    mainViewProgressIndicator.Margin = new Thickness(0);

    // Sometimes the Main Progressbar hides the FileListBoxProgressIndicator. This may not happen.
    mainPictureProgressIndicator.IsHitTestVisible = false;
    mainPictureProgressIndicator.Cursor = Cursors.Arrow;

    mainPictureProgressIndicator.UpdateLayout();
  }
}

#endregion
#region IExtendedCommandsHandler

/// <summary>
/// Returns -1 when there is no image processor. Otherwise it returns the DoCommand_4i_8f result, or
/// 0 if that call threw, since the worker logs the exception and leaves nResult untouched.
/// </summary>
public int HandleDoCommand4i8fEndlessProgress(ulong command, int count,
  int i1, int i2, int i3, int i4,
  double x1, double y1, double x2, double y2,
  double x3, double y3, double x4, double y4)
{
  if (m_ActualImageProcessor == null)
  {
    return -1;
  }
  int nResult = 0;
  // nResult is captured by the delegate and written on the worker thread. It is read only after
  // Join has returned true, so the final value is seen.
  Thread handleEffectThread = new Thread(delegate()
    {
      try
      {
        nResult = m_ActualImageProcessor.DoCommand_4i_8f(command, count, i1, i2, i3, i4, x1, y1, x2, y2, x3, y3, x4, y4);
      }
      catch (Exception ex)
      {
        log.Exception(ex);
      }
    });
  // The worker thread runs in a single-threaded apartment at normal priority.
  handleEffectThread.SetApartmentState(ApartmentState.STA);
  handleEffectThread.Priority = ThreadPriority.Normal;
  handleEffectThread.Start();

  // Progress is shown after the thread has started, so the work runs while the indicator animates.
  ShowMainProgress(true, ProgressBarMode.none, true);
  // Join(50) waits at most 50 ms per pass. Between passes DoEvents is called on the application,
  // cast to AshApplication, so the window keeps repainting. The loop ends once the thread has
  // finished.
  while (!handleEffectThread.Join(50) && handleEffectThread.IsAlive)
  {
    if (Application.Current != null)
    {
      ((AshApplication)(Application.Current)).DoEvents();
    }
  }
  // Hiding passes false for bAllowDisableDarkenEffekt, so darkening switched on at the start, when
  // several images are selected, is not lifted here.
  ShowMainProgress(false, ProgressBarMode.none, false);
  return nResult;
}

/// <summary>
/// Returns -1 with no processor. Otherwise it returns the first integer from ImageEffect_Apply's
/// result info, or 0 when that info is null, holds no integers, or the call threw.
/// </summary>
public int HandleDoCommandImageEffectEndlessProgress(string sEffectUri)
{
  if (m_ActualImageProcessor == null)
  {
    return -1;
  }
  int nResult = 0;
  Thread handleEffectThread = new Thread(delegate()
    {
      try
      {
        PO_ResultInfoObject resultInfo = m_ActualImageProcessor.ImageEffect_Apply(sEffectUri);
        if (resultInfo != null && resultInfo.GetIntValueCount() > 0)
        {
          nResult = resultInfo.GetIntValue(0);
        }
      }
      catch (Exception ex)
      {
        log.Exception(ex);
      }
    });
  handleEffectThread.SetApartmentState(ApartmentState.STA);
  handleEffectThread.Priority = ThreadPriority.Normal;
  handleEffectThread.Start();

  // The same show, pump and hide cycle as HandleDoCommand4i8fEndlessProgress, including leaving
  // darkening in place on hide.
  ShowMainProgress(true, ProgressBarMode.none, true);
  while (!handleEffectThread.Join(50) && handleEffectThread.IsAlive)
  {
    if (Application.Current != null)
    {
      ((AshApplication)(Application.Current)).DoEvents();
    }
  }
  ShowMainProgress(false, ProgressBarMode.none, false);
  return nResult;
}

/// <summary>
/// Runs DoCommand_6i on an STA worker thread with the same progress and event-pump cycle. It
/// returns -1 with no processor and 0 if the call threw.
/// </summary>
public int HandleDoCommand6iEndlessProgress(ulong nCommand, int nParamCount,
  int nValue1, int nValue2, int nValue3, int nValue4, int nValue5, int nValue6)
{
  if (m_ActualImageProcessor == null)
  {
    return -1;
  }
  int nResult = 0;
  Thread handleCommandThread = new Thread(delegate()
    {
      try
      {
        nResult = m_ActualImageProcessor.DoCommand_6i(nCommand, nParamCount, nValue1, nValue2, nValue3, nValue4, nValue5, nValue6);
      }
      catch (Exception ex)
      {
        log.Exception(ex);
      }
    });
  handleCommandThread.SetApartmentState(ApartmentState.STA);
  handleCommandThread.Priority = ThreadPriority.Normal;
  handleCommandThread.Start();

  ShowMainProgress(true, ProgressBarMode.none, true);
  // The loop exits only after Join succeeds, so nResult is read after the worker has written it.
  while (!handleCommandThread.Join(50) && handleCommandThread.IsAlive)
  {
    if (Application.Current != null)
    {
      ((AshApplication)(Application.Current)).DoEvents();
    }
  }
  ShowMainProgress(false, ProgressBarMode.none, false);
  return nResult;
}

        #endregion
    }
}

/*
 * Ends and starts the photo editing tools, and runs the main window's own lifecycle: the native
 * message hook, the first-shown setup, closing, layout toggles and shortcut routing. Each tool end
 * arrives through an on... method that runs the matching handle...EndAction synchronously on the
 * UI thread. That handler darkens the window, finishes the editor with bBreak (true means cancel),
 * shows any error code, clears or restores the tool mode and refreshes the images. Live actions
 * share m_ActualLiveActionCommand and m_lastActionCommand. Resizable live actions also borrow the
 * scroll viewer's input and the view's output listeners until their end handler hands them back to
 * mainView.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Photooptimizer.classes;
using Photooptimizer.Dialogs;
using Photooptimizer.Interop.classes;
using System.Threading;
using System.Windows.Interop;
using Ash_Lang2;
using Ash_Lang2.Interop;
using Ash_Inet;
using Peru;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Common;
using System.Windows.Media;
using System.Windows.Threading;
using Photooptimizer.Interop;
using System.Windows.Controls;
using Photooptimizer.classes.utils;

using System.Diagnostics;
using Common.Logging.Interfaces;
using Photooptimizer.Controls;
using Photooptimizer.ToolMenuPanels;

namespace Photooptimizer
{
    public partial class MainWindow
    {

        /// <summary>
        /// Starts a live action that is edited through the resizable on-screen editor. The command
        /// is recorded as both current and last action, and the processor is initialised with it.
        /// Input and output of the view are then routed through the editor, and the command's
        /// parameter infos go to the tool menu item's resizing panel.
        /// </summary>
        private void handleStartShearLiveAction(MainCommands command)
        {
            // With no active processor nothing starts and no field changes, so
            // m_ActualLiveActionCommand keeps whatever value it had before.
            if (m_ActualImageProcessor == null)
            {
                return;
            }

            m_ActualLiveActionCommand = command;
            m_lastActionCommand = m_ActualLiveActionCommand;

            HandleGCCollect();

            // The command's enum value goes to the processor as a 64-bit id and the current
            // process id as a 32-bit value. The third argument is 0 in all three start methods
            // here.
            m_ActualImageProcessor.InitLiveAction((UInt64)command, (UInt32)Process.GetCurrentProcess().Id, 0);

            // One editor is reused across starts. handleResizableLiveActionEndAction sets the
            // field back to null, so the first start after an end builds a new one.
            if (m_ResizableImageEditor == null)
            {
                m_ResizableImageEditor = new CResizableImageEditor(mainView, mainView, Globals.HelpIDShear, Globals.PictureIdLive, viemodedarkenrect);
            }
            // Init runs on every start, including on a reused editor.
            m_ResizableImageEditor.Init();
            // From here on, scroll-viewer input and view rendering both go through the editor.
            // They return to mainView and null only in handleResizableLiveActionEndAction.
            mainScrollViewer.inputEventListener = m_ResizableImageEditor;
            mainView.outputEventListener = m_ResizableImageEditor;

            // Redraws at once so the editor's overlay is visible before the panel opens.
            mainView.InvalidateVisual();

            // The parameter info object is disposed as soon as the panel handler returns.
            using (PO_CommandParamInfoObject poSliderParamInfos = m_ActualImageProcessor.getLiveActionParamInfos((UInt64)command))
            {
                mainToolMenu.getItem(command).startPanelHandler_LiveResizing(command, poSliderParamInfos, m_ResizableImageEditor);
            }
        }

        /// <summary>
        /// Starts a live action controlled by value sliders. The panel opens only when
        /// InitLiveAction returns a non-negative value. On a negative value the command has still
        /// been recorded as current and last action, but no panel appears.
        /// </summary>
        private void handleStartLiveAction(MainCommands command)
        {
            if (m_ActualImageProcessor == null)
            {
                return;
            }

            m_ActualLiveActionCommand = command;
            m_lastActionCommand = m_ActualLiveActionCommand;

            HandleGCCollect();

            int nRet = m_ActualImageProcessor.InitLiveAction((UInt64)command, (UInt32)Process.GetCurrentProcess().Id, 0);
            
            if (nRet >= 0)
            {
                // The info object lives only for the duration of the startPanelHandler_ValueSlider
                // call.
                using (PO_CommandParamInfoObject poSliderParamInfos = m_ActualImageProcessor.getLiveActionParamInfos((UInt64)command))
                {
                    mainToolMenu.getItem(command).startPanelHandler_ValueSlider(command, poSliderParamInfos);
                }
            }
        }

        /// <summary>
        /// Starts the light curves live action in the same order as the slider action: record the
        /// command, init the processor, and open the light curves panel only when the init result
        /// is zero or positive.
        /// </summary>
        private void handleLightCurvesAction(MainCommands command)
        {
            if (m_ActualImageProcessor == null)
            {
                return;
            }

            m_ActualLiveActionCommand = command;
            m_lastActionCommand = m_ActualLiveActionCommand;

            HandleGCCollect();

            int nRet = m_ActualImageProcessor.InitLiveAction((UInt64)command, (UInt32)Process.GetCurrentProcess().Id, 0);

            if (nRet >= 0)
            {
                using (PO_CommandParamInfoObject poLightCurveParamInfos = m_ActualImageProcessor.getLiveActionParamInfos((UInt64)command))
                {
                    mainToolMenu.getItem(command).startPanelHandler_LightCurves(command, poLightCurveParamInfos);
                }
            }
        }

        /// <summary>
        /// Finishes the rotate tool. Unlike cut, align and perspective, the editor is always reset
        /// and dropped, the last action is cleared and the whole tool menu is closed, whether
        /// bBreak is true or not. Rotating therefore never stays open for another round.
        /// </summary>
        public void handleRotateEndAction(bool bBreak, bool bUpdateImages)
        {
            Int32 nRet = 0;
            // The darken effect brackets the end step. The early return below removes it again
            // when there is no editor to finish.
            HandleDarkenEffect(true);

            try
            {
                if (m_RotateEditor != null)
                {
                    // If EndInit throws, nRet keeps its initial 0, so HandleShowError below
                    // receives 0 rather than a failure code.
                    nRet = m_RotateEditor.EndInit(bBreak);

                    m_RotateEditor.Reset();
                    m_RotateEditor = null;
                }
                else
                {
                    HandleDarkenEffect(false);
                    return;
                }
            }
            catch (Exception e)
            {
                log.Exception(e);
            }

            HandleShowError(nRet);

            HandleDarkenEffect(false);

            // The mode and the last action are cleared before the images are refreshed.
            HandleCheckMode(MainCommands.none);
            m_lastActionCommand = MainCommands.none;

            if (bUpdateImages)
            {
                updateImages(true, true, true);
            }


            // this closes the entire toolmenu and resets!
            mainToolMenu.closeAllActions(bUpdateImages);
        }



        /// <summary>
        /// Finishes one cut. On a break the editor is dropped and the mode cleared. On apply the
        /// editor and the cut mode stay, and after the refresh ResetSameAspect(0) prepares the
        /// editor for another cut. For example, applying a crop with bBreak false leaves the cut
        /// tool open on the cropped image.
        /// </summary>
        public void handleCutEndAction(bool bBreak, bool bUpdateImages)
        {
            Int32 nRet = 0;
            HandleDarkenEffect(true);

            try
            {

                if (m_CutEditor != null)
                {
                    // bBreak is passed straight through, so the editor decides whether the cut is
                    // discarded or applied.
                    nRet = m_CutEditor.EndInit(bBreak);

                    if (bBreak)
                    {
                        m_CutEditor = null;
                    }
                }				
            }
            catch (Exception e)
            {
                log.Exception(e);
            }

            HandleShowError(nRet);


            HandleDarkenEffect(false);

            // The tool mode is cleared only on a break. After an apply the cut mode stays active.
            if (bBreak)
            {
                HandleCheckMode(MainCommands.none);
            }

            if (bUpdateImages)
            {
                updateImages(true, true, true);
            }


            if (!bBreak)
            {
                // This runs after updateImages, so the editor reset happens against the refreshed
                // image. The null-conditional covers the case where no editor existed.
                m_CutEditor?.ResetSameAspect(0);
            }

        }

        /// <summary>
        /// Finishes the horizontal align tool with the same pattern as cut. A break drops the
        /// editor and clears the mode. An apply keeps both and re-runs Init on the editor after the
        /// image refresh, ready for another alignment.
        /// </summary>
        public void handleHorizontalAlignEndAction(bool bBreak, bool bUpdateImages)
        {
            Int32 nRet = 0;
            HandleDarkenEffect(true);

            try
            {

                if (m_HorizontalAlignEditor != null)
                {
                    nRet = m_HorizontalAlignEditor.EndInit(bBreak);

                    if (bBreak)
                    {
                        m_HorizontalAlignEditor = null;
                    }
                }

            }
            catch (Exception e)
            {
                log.Exception(e);
            }

            HandleShowError(nRet);

            HandleDarkenEffect(false);

            if (bBreak)
            {
                HandleCheckMode(MainCommands.none);
            }

            if (bUpdateImages)
            {
                updateImages(true, true, true);
            }


            if (!bBreak)
            {
                // Re-initialises the kept editor only after updateImages, so it starts from the
                // aligned image.
                m_HorizontalAlignEditor?.Init();
            }

        }

        /// <summary>
        /// Finishes the perspective tool exactly like horizontal align. The editor is dropped on a
        /// break, and on an apply it is kept and re-initialised after the refresh.
        /// </summary>
        public void handlePerspectiveEndAction(bool bBreak, bool bUpdateImages)
        {
            Int32 nRet = 0;
            HandleDarkenEffect(true);

            try
            {

                if (m_PerspectiveEditor != null)
                {
                    nRet = m_PerspectiveEditor.EndInit(bBreak);

                    if (bBreak)
                    {
                        m_PerspectiveEditor = null;
                    }
                }

            }
            catch (Exception e)
            {
                log.Exception(e);
            }

            HandleShowError(nRet);

            HandleDarkenEffect(false);

            if (bBreak)
            {
                HandleCheckMode(MainCommands.none);
            }

            if (bUpdateImages)
            {
                updateImages(true, true, true);
            }
            


            if (!bBreak)
            {
                m_PerspectiveEditor?.Init();                
            }

        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous. A caller on another thread blocks until the end
        /// handler has completed on the UI thread.
        /// </summary>
        public void onResizableLiveActionEndAction(bool bBreak, bool bUpdateImages)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(
                () =>
                {
                    handleResizableLiveActionEndAction(bBreak, bUpdateImages);
                }
            ));
        }

        /// <summary>
        /// Finishes a resizable live action. It ends the processor's live action behind a progress
        /// indicator, shows any error and drops the editor. It then gives input back to mainView,
        /// clears the view's output listener and refreshes. On apply it either closes the tool menu
        /// or returns to the same mode, depending on the command.
        /// </summary>
        public void handleResizableLiveActionEndAction(bool bBreak, bool bUpdateImages)
        {
            try
            {
                Int32 nRet = 0;
                HandleDarkenEffect(true);

                if (m_ActualImageProcessor != null)
                {
                    // Ending the live action runs on a worker thread while this thread keeps
                    // pumping messages. nRet stays 0 without a processor.
                    nRet = handleResizableLiveActionEndActionEndlessProgress(bBreak);
                }

                HandleShowError(nRet);

                HandleDarkenEffect(false);

                // The editor is de-initialised before its reference is dropped, and the field is
                // nulled even when it was already null.
                if (m_ResizableImageEditor != null)
                {
                    m_ResizableImageEditor.DeInit();
                }
                m_ResizableImageEditor = null;

                HandleCheckMode(MainCommands.none);

                // Restores the routing that handleStartShearLiveAction replaced with the editor.
                mainScrollViewer.inputEventListener = mainView;
                mainView.outputEventListener = null;
                mainView.InvalidateVisual();



                // Only a break clears the current live command. On apply it is kept, because the
                // branch below needs it to decide what happens next.
                if (bBreak)
                {
                    m_ActualLiveActionCommand = MainCommands.none;
                    m_lastActionCommand = m_ActualLiveActionCommand;
                }

                if (bUpdateImages)
                {
                    updateImages(true, true, true);
                }


                if (!bBreak)
                {
                    // Globals.IsCloseLiveAction chooses the outcome after an apply. Commands it
                    // accepts close the whole tool menu. Any other command goes back to its own
                    // mode so the user can apply it again.
                    if (Globals.IsCloseLiveAction(m_ActualLiveActionCommand))
                    {
                        // this closes the entire toolmenu and resets!
                        mainToolMenu.closeAllActions(true);
                    }
                    else
                    {
                        HandleCheckMode(m_ActualLiveActionCommand);                                        
                    }
                }

                HandleUpdateEnable();


            }
            catch (Exception e)
            {
                // On any exception the live command and last action are cleared and all images are
                // refreshed.
                log.Exception(e);

                m_ActualLiveActionCommand = MainCommands.none;
                m_lastActionCommand = m_ActualLiveActionCommand;

                updateImages(true, true, true);
            }
        }

        /// <summary>
        /// Runs EndLiveAction on a new STA thread and returns its result. The argument is !bBreak,
        /// so a break passes false and an apply passes true. The UI thread waits here showing
        /// progress, pumping messages between short joins. nResult is written by the thread's
        /// lambda and read after the wait. It stays 0 if EndLiveAction throws.
        /// </summary>
        public int handleResizableLiveActionEndActionEndlessProgress(bool bBreak)
        {
            int nResult = 0;
            Thread endLiveActionThread = new Thread(() =>
            {
                try
                {
                    nResult = m_ActualImageProcessor.EndLiveAction(!bBreak);
                }
                catch (Exception e)
                {
                    log.Exception(e);
                }
            });

            // The worker thread is created in a single-threaded apartment at normal priority,
            // before Start. Apartment state can only be set before a thread starts.
            endLiveActionThread.SetApartmentState(ApartmentState.STA);
            endLiveActionThread.Priority = ThreadPriority.Normal;

            endLiveActionThread.Start();

            // The indeterminate progress is shown only after the thread has started, and hidden
            // again once it has finished.
            ShowMainProgress(true, ProgressBarMode.none, true);
            // Join(50) returns true as soon as the thread has ended, which stops the loop.
            // Otherwise DoEvents runs roughly every 50 ms so the window keeps repainting and the
            // progress keeps moving.
            while (endLiveActionThread.Join(50) == false && endLiveActionThread.IsAlive)
            {
                // During shutdown Application.Current can be null. The loop then only waits
                // without pumping.
                if (Application.Current != null)
                {
                    ((AshApplication)Application.Current).DoEvents();
                }
            }
            // The progress is hidden before the result is returned to
            // handleResizableLiveActionEndAction.
            ShowMainProgress(false, ProgressBarMode.none, false);
            return nResult;
        }





        #region RedEyeHandling

        /// <summary>
        /// Starts the red eye tool. A red eye editor is created if none exists, and input and
        /// output of the view are routed through it. The editor is then bound to the red_eye menu
        /// item's sub-menu panel.
        /// </summary>
        private void handleStartRedEyeAction()
        {
            HandleGCCollect();


            // An existing editor is reused. handleRedEyeEndAction sets the field to null, so each
            // new round after an end gets a new editor.
            if (m_RedEyeEditor == null)
            {
                m_RedEyeEditor = new CRedEyeImageEditor(mainView, mainView);
            }



            mainScrollViewer.inputEventListener = m_RedEyeEditor;
            mainView.outputEventListener = m_RedEyeEditor;
            mainView.InvalidateVisual();

            // The sub-menu panel is cast directly. A panel of another type would throw
            // InvalidCastException here.
            RedEyePanel redEyePanel = (RedEyePanel)mainToolMenu.getItem(MainCommands.red_eye).getSubMenuPanel();
            redEyePanel.Init();


            if (redEyePanel != null) m_RedEyeEditor.Init(redEyePanel);
            
        }

        /// <summary>
        /// Finishes red eye correction. The editor is always finished, reset and discarded, and
        /// view routing goes back to mainView. On apply (bBreak false) the mode is set back to
        /// red_eye and recorded as the last action, so the tool stays selected.
        /// </summary>
        public void handleRedEyeEndAction(bool bBreak, bool bUpdateImages)
        {
            HandleDarkenEffect(true);

            if (m_RedEyeEditor != null)
            {
                m_RedEyeEditor.EndInit(bBreak);

                m_RedEyeEditor.Reset();
                m_RedEyeEditor = null;
            }


            HandleDarkenEffect(false);

            // The mode is cleared first, and only switched back to red_eye below when the action
            // was applied.
            HandleCheckMode(MainCommands.none);

            // Undoes the listener routing set up in handleStartRedEyeAction.
            mainScrollViewer.inputEventListener = mainView;
            mainView.outputEventListener = null;
            mainView.InvalidateVisual();


            if (bUpdateImages)
            {
                updateImages(true, true, true);
            }

            if (!bBreak)
            {
                HandleCheckMode(MainCommands.red_eye);
                m_lastActionCommand = MainCommands.red_eye;
            }

            
        }

        /// <summary>
        /// Runs the red eye end on the UI thread and blocks the caller until it is done.
        /// </summary>
        public void onEndRedEyeAction(bool bBreak, bool bUpdateImages)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(
                () =>
                {
                    handleRedEyeEndAction(bBreak, bUpdateImages);
                }
            ));
        }

        /// <summary>
        /// The tag of the clicked remove button is passed to the editor as the index of the red eye
        /// entry. The click is ignored when no red eye editor exists.
        /// </summary>
        public void onRemoveButtonClick(int nTag)
        {
            if (m_RedEyeEditor != null) 
                m_RedEyeEditor.removeRedEyeIndex(nTag);
        }
        #endregion




        #region RotateHandling
        /// <summary>
        /// Forwards a new angle in degrees to the rotate panel. Nothing happens when m_RotatePanel
        /// is null, which onEndRotateAction sets after a break.
        /// </summary>
        public void HandleUpdateRotationAngle(double fAngleDegrees)
        {
            m_RotatePanel?.HandleUpdateRotationAngle(fAngleDegrees);
        }
        #endregion
        



        #region Events


        /// <summary>
        /// The end handler runs synchronously on the UI thread. m_RotatePanel is then cleared on
        /// the calling thread, and only on a break.
        /// </summary>
        public void onEndRotateAction(bool bBreak, bool bUpdateImages)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(
                () =>
                {
                    handleRotateEndAction(bBreak, bUpdateImages);
                }
            ));

            if (bBreak)
            {
                m_RotatePanel = null;
            }
        }

        /// <summary>
        /// Runs the cut end on the UI thread and blocks the caller until it returns.
        /// </summary>
        public void onEndCutAction(bool bBreak, bool bUpdateImages)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(
                () =>
                {
                    handleCutEndAction(bBreak, bUpdateImages);
                }
            ));
        }

        /// <summary>
        /// Runs the horizontal align end on the UI thread, synchronously.
        /// </summary>
        public void onEndHorizontalAlignAction(bool bBreak, bool bUpdateImages)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(
                () =>
                {
                    handleHorizontalAlignEndAction(bBreak, bUpdateImages);
                }
            ));
        }

        /// <summary>
        /// Runs the perspective end on the UI thread, synchronously.
        /// </summary>
        public void onEndPerspectiveAction(bool bBreak, bool bUpdateImages)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(
                () =>
                {
                    handlePerspectiveEndAction(bBreak, bUpdateImages);
                }
            ));
        }

    #endregion


        #region AppLevelCalls

        /// <summary>
        /// The save filter string comes from the application object, built around the given default
        /// extension.
        /// </summary>
        public string GetSupportedFileExtensionsSave(string sDefaultextension)
        {
            return PoApp.Instance.GetSupportedFileExtensionsSave(sDefaultextension);
        }

        public string GetSupportedFileExtensionsLoad()
        {
            return PoApp.Instance.GetSupportedFileExtensionsLoad();
        }

        #endregion


        #region Showdialogs

        /// <summary>
        /// The placeholders are replaced after the localized template is looked up. A translation
        /// must keep the %LIB%, %NAME% and %DESTINATION% tokens, or the matching value is simply
        /// not inserted.
        /// </summary>
        private string GetCopyrightNoticeLibAndName(string sLib, string sName, string sLink)
        {
            return Lang.@_("BGR.MainWindow.About.ExternalLibAndNameReference", "This software uses %LIB% by %NAME%. See %DESTINATION% for details.")
                .Replace("%LIB%", sLib)
                .Replace("%NAME%", sName)
                .Replace("%DESTINATION%", sLink);;
        }

        /// <summary>
        /// Same substitution as above, with %NAME% holding the library name and %DESTINATION% the
        /// link.
        /// </summary>
        private string GetCopyrightNoticeLib(string sLibName, string sLink)
        {
            return Lang.@_("BGR.MainWindow.About.ExternalLibReference", "This software uses the %NAME% library. See %DESTINATION% for details.")
                .Replace("%NAME%", sLibName)
                .Replace("%DESTINATION%", sLink);;
        }

        public void HandleShowAboutDialog()
        {
            AboutDialog ad = new AboutDialog(false);
            ad.CenterOnParent(this);
            ad.addStaticTextBlock(GetCopyrightNoticeLib("ImageMagick", "https://imagemagick.org/"));
            ad.addStaticTextBlock(GetCopyrightNoticeLib("dcraw", "http://dcraw-author.example/dcraw/"));
            ad.addStaticTextBlock(GetCopyrightNoticeLibAndName("ExifTool", "Peter Sample", "https://exiftool.org/"));
            ad.addStaticTextBlock(GetCopyrightNoticeLib("Strawberry Perl", "http://strawberryperl.com/"));
            ad.addStaticTextBlock(GetCopyrightNoticeLibAndName("ExifTool Launcher", "Martin Example", "https://launcher-author.example/pages/Artikel/ExifTool-for-Windows"));
            ad.addStaticTextBlock(GetCopyrightNoticeLib("Color Lookup Table", "https://github.com/lut-author/lut#color-lookup-table"));
            // Product text has the form "name (long version)", both taken from Codeman.
            ad.ProductText = Codeman.ApplicationName + " (" + Codeman.VersionLong + ")";
            ad.ProductCopyright = Codeman.ApplicationCopyright;

            ad.Header = new HeaderUserControl();
            ad.SizeToContent = SizeToContent.Height;
            ad.ContentGrid.Margin = new Thickness(53, 8, 8, 8);
            ad.OnLinkClicked += AboutDialog_OnLinkClicked;

            HandleDarkenEffect(true);
            try
            {
                ad.ShowDialog();
            }
            catch { } // is being used always
            HandleDarkenEffect(false);
        }

        /// <summary>
        /// The uninstall instructions link opens the local help topic. Every other link type is
        /// passed to AshInetHelper.OpenLegalLink.
        /// </summary>
        private void AboutDialog_OnLinkClicked(AboutDialog.LinkType type)
        {
            // Special Link REderited on about page handling
            if (type == AboutDialog.LinkType.UninstallInstructions)
            {
                ShowHelp(Globals.HelpIDUninstallInstructions);
            }
            else
            { AshInetHelper.OpenLegalLink(type); }
        }

        /// <summary>
        /// Help is opened for the current UI language's full id together with the given topic.
        /// </summary>
        public void ShowHelp(string sHelpTopic)
        {
            PoApp.Instance.ShowHelp(AshLangManager.CurrentLanguage.FullID, sHelpTopic);
        }

        /// <summary>
        /// Editing user tools goes through the normal command dispatcher, with false as its second
        /// argument.
        /// </summary>
        private void EditUserTools_Click(object sender, EventArgs e)
        {
            HandleMainCommands(MainCommands.usertoolsedit, false);
        }

        private void FeedbackButton_Click(object sender, EventArgs e)
        {
            AshInetHelper.ExecuteAshInetFeedbackFunction();
        }

        /// <summary>
        /// The store button dispatches the same store command as the "S" shortcut.
        /// </summary>
        private void storeButton_Click(object sender, EventArgs e)
        {
            HandleMainCommands(MainCommands.store, false);
        }



        #endregion

        /// <summary>
        /// The window handle exists only once the source is initialised, so the message hook is
        /// attached here after the base call.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            System.IntPtr handle = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WndMessageHook));

        }

        /// <summary>
        /// Window procedure hook. Only WM_USER_TEST_HANDLE and WM_USER_PROGRESS are marked handled. Everything else,
        /// and anything that throws, returns IntPtr.Zero with handled left unchanged, so WPF
        /// processes it normally.
        /// </summary>
        private IntPtr WndMessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            try
            {
                switch (msg)
                {
                    // Request from other instances of this exe => Bring this process  to top
                    case Globals.WM_USER_TEST_HANDLE:
                        // The fixed return value is the reply another instance gets for its
                        // WM_USER_TEST_HANDLE message. Changing it would break the exchange between instances.
                        handled = true;
                        return new IntPtr(Globals.SECURITY_VALUE);

                    // Intercept Progress event messages out from Photooptimizer.Interop
                    case Globals.WM_USER_PROGRESS:
                        // Progress messages carry the percentage in lParam and an image-changed
                        // flag in wParam.
                        Int32 nProgress = (Int32)lParam;
                        Int32 nImageChanges = (Int32)wParam;
                        // Values of 99 and above count as finished. For example, lParam 99 ends
                        // the progress and refreshes the view with a transition, while lParam 40
                        // only keeps the busy indicator shown.
                        if (nProgress >= 99)
                        {
                            // The 1 requests the fast image transition on completion.
                            HandleProgress100(1, nImageChanges);
                        }
                        else
                        {
                            HandleProgress();
                        }

                        handled = true;
                        return IntPtr.Zero;
                }
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
            return IntPtr.Zero;
        }
        
        /// <summary>
        /// Each intermediate progress message only shows the indeterminate main progress. The
        /// percentage itself is not displayed.
        /// </summary>
        private void HandleProgress()
        {
            ShowMainProgress(true, ProgressBarMode.none, true);
        }

        /// <summary>
        /// Hides the progress, forces a layout pass, then refreshes synchronously on the view's
        /// dispatcher. A flag of 1 refreshes only the modified image. Otherwise the resizable
        /// editor refreshes if active, and if not, all images do. With nUseTransition 1, the
        /// current image is cached before the refresh and the fast storyboard runs after it. Always
        /// returns 0.
        /// </summary>
        private Int32 HandleProgress100(Int32 nUseTransition, Int32 nImageChanges)
        {
            ShowMainProgress(false, ProgressBarMode.none, false);
            this.UpdateLayout();

            mainView.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(
                () =>
                {
                    try
                    {
                        if (nUseTransition == 1)
                        {
                            // The cached copy is taken before any image is replaced, so the
                            // storyboard below has the old picture to transition from.
                            updateCachedImageForTransition();
                        }

                        if (nImageChanges == 1)
                        {
                            // ImageChanges is set if Progress is done on already calculated image
                            // example rotate 90 degree (no need to ensuare real preview then)
                            mainView.updateModifiedImage(true, false);
                        }
                        else if (m_ResizableImageEditor != null)
                        {
                            m_ResizableImageEditor.UpdateImages(true);
                        }
                        else
                        {
                            updateImages(true, true, true);
                        }

                        if (nUseTransition == 1)
                        {
                            // The transition storyboard comes from the window's resources under a
                            // fixed key. A missing key makes the cast fail and lands in the catch.
                            BeginStoryboard((Storyboard)Resources["ImageChangedTransitionFast"]);
                            mainView.doInvalidateVisual();
                        }
                    }
                    catch (Exception e)
                    {
                        log.Exception(e);

                        // Any failure during the refresh is logged and reported through the error
                        // display with code -100.
                        HandleShowError(-100);
                    }
                }
            ));

            return 0;
        }

        #region SomeHandlers

        /// <summary>
        /// First-shown setup, deferred with BeginInvoke and guarded by m_bShownHandled so it runs
        /// once. The order is: application start, which closes the app on a non-zero code; log
        /// setup; main menu; feedback button visibility. Then it opens a file passed on the command
        /// line, or the example folder on a first start.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {

            // is declared as with events just executed in case no other msg, event or something else is done i.ex if errormessage are shown
            Dispatcher.BeginInvoke(new System.Action(
               () =>
               {
                   if (!m_bShownHandled)
                   {
                       m_bShownHandled = true;

                       // Any non-zero result closes the app. Only code 6 first shows a message
                       // box.
                       Int32 nRet = PoApp.Instance.OnWindowShown(this);
                       if (nRet != 0)
                       {
                           if (nRet == 6)
                               System.Windows.Forms.MessageBox.Show($"A dependency component caused an error. Please concact our support team.", "Error");

                           CloseApp();
                           return;
                       }


                       ((AshApplication)Application.Current).LogFolderOverridePath = AshInetManager.GetLogPath();
                       ((AshApplication)Application.Current).InitializeLogManager();

                       ((App)Application.Current).initLogs();


                       InitMainMenu();

                       Interop.classes.PoApp.AppFeatures appFeatures = Photooptimizer.Interop.classes.PoApp.Instance.Features;
                       // The feedback button is collapsed, not hidden, when the feature flag is
                       // off, so it takes no layout space.
                       Visibility feedbackVisiblity = appFeatures.bShowFeedback ? Visibility.Visible : Visibility.Collapsed;
                       FeedbackButton.Visibility = feedbackVisiblity;

                       try
                       {
                           // If the user has clicked an image or given an image open as argument!
                           bool bFound;
                           bFound = false;
                           // An empty command string means no file was passed.
                           string sOpenFileCommand = ((App)Application.Current).GetOpenFileCommand();
                           if (sOpenFileCommand.Length > 0)
                           {
                               Peru.Uri uri = Pathes.NativePathToUri(sOpenFileCommand);

                               // Only a uri with the "file" scheme pointing to an existing file is
                               // opened. It goes into the file list as a one-item list, and bFound
                               // then blocks the example folder.
                               if (Pathes.GetScheme(uri).Equals("file")
                               && Peru.System.FileExists(uri))
                               {
                                   List<Peru.Uri> uris;
                                   uris = new List<Peru.Uri>();
                                   uris.Add(uri);
                                   if (uris.Count > 0
                                   && m_fileListBox != null)
                                   {
                                       bFound = true;
                                       AddFilesToList(uris);
                                   }
                               }
                           }

                           // The example folder loads only when no file was opened and this is the
                           // first start. Its path is read from stored settings, with "" as the
                           // default.
                           if (!bFound && m_bIsfirstStart)
                           {
                               string sExampleFolder = LoadString(Globals.REG_EXAMPLE_FOLDER, "");
                               if (m_fileListBox != null) AddFolderToList(sExampleFolder);
                           }
                       }
                       catch (Exception e2)
                       {
                           log.Exception(e2);
                       }
                   }
               }
           ), null);


        }

        /// <summary>
        /// Loads the example folder into the file list, as the first start does.
        /// </summary>
        public void OpenSampleFolder()
        {
            // Nothing happens while no file list exists.
            string sExampleFolder = LoadString(Globals.REG_EXAMPLE_FOLDER, "");
            if (m_fileListBox != null) AddFolderToList(sExampleFolder);
        }

        private void BreakCallbacks()
        {
            PoApp.Instance.BreakCallbacks();
        }

        /// <summary>
        /// At shutdown, if the session produced backups, the user is asked whether to delete them.
        /// A true result from the modal box deletes all session backups. Any other result keeps
        /// them, and with no backups nothing is shown.
        /// </summary>
        private void handleBackupDeletion()
        {
            if (!PoApp.Instance.HasSessionBackups())
            {
                return;
            }

            string szQuestion = Lang._("Photooptimizer.Mainwindow.deleteSessionBackups.text",
                 "The program has created backups from all modified files." +
                 "\n\nDo you want these backup files to be deleted? If they are deleted then you cannot undo the changes made to your files anymore.\n\nDelete these backup files?");

            POMessagebox poDeleteBackupsMessagebox = new POMessagebox(Lang._("Photooptimizer.Mainwindow.deleteSessionBackups.Caption", "Delete backups?"),
                szQuestion,
                POMessagebox.MessageImage.Question, POMessagebox.MessageButton.YesNo, "");

            bool bdeleteSessionBackup = poDeleteBackupsMessagebox.HandleShowModalDarkenParent();
            if (bdeleteSessionBackup)
            {
                PoApp.Instance.DeleteSessionBackups();
            }
        }

        /// <summary>
        /// One WinForms timer is created on first use and reused. Its tick stops the timer and
        /// calls Close, which runs Window_Closing again. A second call before the tick only changes
        /// the interval and restarts it.
        /// </summary>
        private void StartCloseTimer(int nIntervall)
        {
            if (m_RecloseTimer == null)
            {
                m_RecloseTimer = new System.Windows.Forms.Timer();
                m_RecloseTimer.Tick += (s,e)=>
                {
                    m_RecloseTimer.Stop();
                    Close();
                };
            }


            m_RecloseTimer.Interval = nIntervall;
            m_RecloseTimer.Start();

        }

        /// <summary>
        /// Closing runs in a fixed order. First the block flag, then closing the tool menu and
        /// stopping the file list. Then the start-up delay, then unsaved changes. Only after those
        /// does it break callbacks, store the layout and window placement, delete the working image
        /// and ask about backups. Any early return cancels this close attempt.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs eArgs)
        {
            
            if (m_bBlockClosing)
            {
                eArgs.Cancel = true;
                return;
            }

            // Open tools are closed without an image refresh before anything else, even if the
            // close is cancelled later.
            mainToolMenu.closeAllActions(false);

            if (m_fileListBox != null)
            {
                m_fileListBox.DisableWatchers();
                m_fileListBox.BreakLoading();
            }

            // DateTime ticks are 100 ns. Take a close requested 3 s after start: 30,000,000 ticks
            // is below the limit, so the close is cancelled and retried 5 s later. At 8 s it is
            // still too early and retried again, and at 13 s it proceeds.
            long nTickDiff = DateTime.Now.Ticks - m_StartTimeTicks;
            if (nTickDiff < 100000000)  // 10 seconds
            {
                StartCloseTimer(5000);

                eArgs.Cancel = true;
                return;
            }

            // now is save time to close
            // do this here something may go wrong

            if (!ensureChangesSaved())
            {
                m_fileListBox.EnableWatchers();

                eArgs.Cancel = true;
                return;
            }

            
            this.log.Info("Program closing... ");

            // Early break callbacks! to avoid progress and close events  while busy with shutdown see AI handling problem!
            this.BreakCallbacks();

            if (m_fileListBox != null)
            {
                m_fileListBox.DisableWatchers();
                m_fileListBox.BreakLoading();


                m_LastFirstColumnLength = FirstColumn.Width;
                double fFirstSize = FirstRow.Height.Value;
                double fSecondSize = SecondRow.Height.Value;
                double fCompleteSize = fFirstSize + fSecondSize;
                // The first row's share of the two rows is stored as a rounded percentage. For
                // example, heights of 3* and 1* store 75.
                PoApp.Instance.StoreInt(Globals.REG_FIRSTROWHEIGHT, common.roundToInt(fFirstSize / fCompleteSize * 100.0));

                fFirstSize = FirstColumn.Width.Value;
                fSecondSize = SecondColumn.Width.Value;
                fCompleteSize = fFirstSize + fSecondSize;
                // The column split is stored the same way. For example, widths of 1* and 4* store
                // 20.
                PoApp.Instance.StoreInt(Globals.REG_FIRSTCOLUMNWIDTH, common.roundToInt(fFirstSize / fCompleteSize * 100.0));

                // Position and actual size are truncated to whole numbers. The maximized state is
                // stored separately as 1 or 0.
                PoApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_X, (int)Left);
                PoApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_Y, (int)Top);
                PoApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_WIDTH, (int)ActualWidth);
                PoApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_HEIGHT, (int)ActualHeight);
                Boolean bIsMaximized = WindowState == WindowState.Maximized;
                PoApp.Instance.StoreInt(Globals.REG_WINDOW_MAXIMIZED, bIsMaximized ? 1 : 0);

                // The file list reference is cleared once its settings are stored.
                m_fileListBox = null;
            }


            // Delete Temp_Actual and examples
            deleteActualImageObject(true);

            // The backup question is asked last, after the working image has been deleted.
            handleBackupDeletion();
        }

        /// <summary>
        /// Sets the buttons to normal-layout state: the fullscreen button is visible and the
        /// restore button hidden.
        /// </summary>
        private void initscreenbuttonmode()
        {
            fullscreenbutton.Visibility = Visibility.Visible;
            normalscreenbutton.Visibility = Visibility.Hidden;

            HandleUpdateEnable();
        }





        /// <summary>
        /// Runs automatic optimisation in a background worker: the optimization call, then
        /// autocontrast and autonormalize. The optimisation result is passed on through e.Result.
        /// On completion the images and view mode are refreshed. The feedback dialog opens only
        /// when the stored setting is 1, the image is shown, and a result exists. Progress is
        /// hidden at the end.
        /// </summary>
        private void handleAutoOptimize2()
        {
            HandleGCCollect();

            if (m_ActualImageProcessor != null)
            {


                POBackgroundWorker optimizeWorker = new POBackgroundWorker(false);
                optimizeWorker.DoWork += delegate (object s, DoWorkEventArgs e)
                {
                    try
                    {
						// The processor is checked again inside the worker, since the field can
						// change between scheduling and running.
						if (m_ActualImageProcessor != null)
						{
							// if none had been optimized, just return -1 and show an info
							e.Result = m_ActualImageProcessor.DoAICOptimization();

							// Autocontrast and autonormalize run after the optimisation whatever
							// result it returned.
							m_ActualImageProcessor.DoCommand((ulong)MainCommands.autocontrast);
							m_ActualImageProcessor.DoCommand((ulong)MainCommands.autonormalize);
						}
                    }
                    catch (Exception e1)
                    {
                        log.Exception(e1);
                    }
                };

                optimizeWorker.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs e)
                {
                    // e.Result stays null if the processor became null or the work threw. No
                    // feedback is shown then.
                    int? nRes = e.Result as int?;
					
                    // The refresh result decides whether feedback may be shown at all.
                    bool bIsShown = updateImages(false, true, false);
                    handleResetViewMode();

                    if (LoadInt(Globals.REG_SHOW_SINGLEFEEDBACK, Globals.SHOWPROCESSINGFEEDBACK_DEFAULT) == 1
                        & bIsShown && nRes.HasValue)
                    {
                        HandleDarkenEffect(true);
                        try
                        {
                            FeedbackDialog dialog = new FeedbackDialog(nRes.Value, false);
                            dialog.HandleShowModal();
                        }
                        catch (Exception e1)
                        {
                            log.Exception(e1);
                        }
                        HandleDarkenEffect(false);
                    }

                    // The progress is hidden on every completion path, after the optional dialog
                    // closes.
                    ShowMainProgress(false, ProgressBarMode.none, true);
                };




                // The progress is shown before the worker starts and hidden only in its completion
                // handler.
                ShowMainProgress(true, ProgressBarMode.none, true);
                optimizeWorker.RunWorkerAsync();
			
            }
        }
        #endregion

        /// <summary>
        /// Enlarges the image area. The current first row height and column width are saved for
        /// restoring. The first column is animated to 0*, and the first row to ten times the
        /// combined star height of both rows. For example, rows of 3* and 1* make the first row
        /// 40*, leaving the second row about 1/41 of the height.
        /// </summary>
        private void fullscreenbutton_Click(object sender, EventArgs e)
        {
            m_bFileListAutoExpandedOnce = true;

            m_LastFirstRowLength = FirstRow.Height;
            m_LastFirstColumnLength = FirstColumn.Width;

            // Animations have only to be set on one side, so ok
            //  see http://stackoverflow.com/questions/11683482/animating-griddefinition-height-on-window-activated

            // ensure the last active columns are also in max height mode
            double fNewHeight = (FirstRow.Height.Value + SecondRow.Height.Value) * 10;

            GridColumnAnimation anim = new GridColumnAnimation();
            anim.HandleAnimation(FirstColumn, new GridLength(0, GridUnitType.Star), 0.4);

            GridRowAnimation anim2 = new GridRowAnimation();
            anim2.HandleAnimation(FirstRow, new GridLength(fNewHeight, GridUnitType.Star), 0.4);

            fullscreenbutton.Visibility = Visibility.Hidden;
            normalscreenbutton.Visibility = Visibility.Visible;

            HandleUpdateEnable();


        }

        /// <summary>
        /// Restores the saved first column width and row height over 0.2 s and swaps the buttons
        /// back.
        /// </summary>
        private void normalscreenbutton_Click(object sender, EventArgs e)
        {
            // Animations have only to be set on one side, so ok
            //  see http://stackoverflow.com/questions/11683482/animating-griddefinition-height-on-window-activated
            GridColumnAnimation anim = new GridColumnAnimation();
            anim.HandleAnimation(FirstColumn, m_LastFirstColumnLength, 0.2);

            GridRowAnimation anim2 = new GridRowAnimation();
            anim2.HandleAnimation(FirstRow, m_LastFirstRowLength, 0.2);

            fullscreenbutton.Visibility = Visibility.Visible;
            normalscreenbutton.Visibility = Visibility.Hidden;

            HandleUpdateEnable();

        }

        /// <summary>
        /// Double-clicking the left splitter toggles the first column. When it holds more than 10%
        /// of the width, its size is saved and it collapses to 0*. Otherwise the saved width is
        /// restored. For example, widths of 1* and 3* (25%) collapse, while 0* and 3* restore.
        /// </summary>
        private void LeftGridSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            double fColWidth1 = FirstColumn.Width.Value;
            double fColWidth2 = SecondColumn.Width.Value;
            double fSum = fColWidth1 + fColWidth2;


            if ((fColWidth1 / fSum) > 0.1)
            {
                m_LastFirstRowLength = FirstRow.Height;
                m_LastFirstColumnLength = FirstColumn.Width;

                // Animations have only to be set on one side
                GridColumnAnimation anim = new GridColumnAnimation();
                anim.HandleAnimation(FirstColumn, new GridLength(0, GridUnitType.Star), 0.2);
                fullscreenbutton.Visibility = Visibility.Hidden;
                normalscreenbutton.Visibility = Visibility.Visible;
            }
            else
            {

                // https://www.codeproject.com/Articles/204775/WPF-Animations-step-by-step-Part-Animating-a-Griddefinition

                GridColumnAnimation anim = new GridColumnAnimation();
                anim.HandleAnimation(FirstColumn, m_LastFirstColumnLength, 0.2);
                fullscreenbutton.Visibility = Visibility.Visible;
                normalscreenbutton.Visibility = Visibility.Hidden;
            }
            HandleUpdateEnable();
        }

        /// <summary>
        /// Double-clicking the top splitter hides the second row (the file list) when it holds more
        /// than 10% of the height, and otherwise restores the saved height of the first row.
        /// </summary>
        private void TopGridSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            m_bFileListAutoExpandedOnce = true;

            double fRowHeight1 = FirstRow.Height.Value;
            double fRowHeight2 = SecondRow.Height.Value;
            double fSum = fRowHeight1 + fRowHeight2;

            GridRowAnimation anim = new GridRowAnimation();
            // For example, rows of 3* and 1* give 25% for the second row. The current height is
            // saved and the first row grows to 40*. At 0.1 or below, the saved height comes back.
            if ((fRowHeight2 / fSum) > 0.1)
            {
                m_LastFirstRowLength = FirstRow.Height;

                // Animations have only to be set on one side
                anim.HandleAnimation(FirstRow, new GridLength(fSum * 10, GridUnitType.Star), 0.2);
            }
            else
            {
                anim.HandleAnimation(FirstRow, m_LastFirstRowLength, 0.2);
            }
        }



        #region ShortCutsHandling

        /// <summary>
        /// Every registered shortcut ends here: the active editor gets it, a live action without an
        /// editor takes it in popup mode, and the normal mode handles it otherwise.
        /// </summary>
        private void ShortCutsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The routed command's name is the key that the editors and the mode handlers match
            // on.
            String sCommand = ((RoutedCommand)e.Command).Name;
            switch (m_nToolMode)
            {
                case toolModes.tm_cut: m_CutEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_rotate: m_RotateEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_freeRotate: m_HorizontalAlignEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_perspective: m_PerspectiveEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_redEye: m_RedEyeEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_Bleaching: m_BleachingEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_CloneArea: m_CloneAreaEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_RemoveSpot: m_RemoveSpotEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_text: m_TextEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_watermarkWindow: m_WatermarkEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_imageEffectsWindow1: m_SingleImageEffectsEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_multiImageEffectsWindow: m_MultiImageEffectsEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_imageAgeWindow: m_ImageAgeEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_imageFrameWindow: m_ImageFrameEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_imageOverlayWindow: m_ImageOverlayEditor?.ExecuteShortCut(sCommand); break;
                // Implode, swirl, shear and wave all share the one resizable editor.
                case toolModes.tm_implode:
                case toolModes.tm_swirl:
                case toolModes.tm_shear:
                case toolModes.tm_wave: m_ResizableImageEditor?.ExecuteShortCut(sCommand); break;
                case toolModes.tm_LiveAction:
                // Slider and light-curve live actions have no editor field, so their shortcuts go
                // to popup mode.
                case toolModes.tm_LightCurves: ShortCutsExecutedPopupMode(sCommand); break;
                default: ShortCutsExecutedNormalMode(sCommand); break;
            }
        }

        /// <summary>
        /// While a live action is open, only F1 is handled. Every other shortcut is ignored.
        /// </summary>
        private void ShortCutsExecutedPopupMode(String sCommand)
        {

            if (sCommand.Equals("F1"))
            {
                // Problem: some actions are running with help ids like align or cut
                // So ask for the action command we are performing
                String sHelpid = Globals.MainCommandToHelpId(m_ActualLiveActionCommand);
                ShowHelp(sHelpid);
            }
        }
        /// <summary>
        /// Maps each shortcut name to a main command through case-sensitive string comparison. Only
        /// Delete goes to file removal instead of a command. Names not listed here do nothing.
        /// </summary>
        private void ShortCutsExecutedNormalMode(String sCommand)
        {


            if (sCommand.Equals("F1"))
            {
                HandleMainCommands(MainCommands.helpcontents, false);
            }



            else if (sCommand.Equals("F5"))
            {
                // Neu Laden aka uebernehmen
                HandleMainCommands(MainCommands.refresh, false);
            }

            else if (sCommand.Equals("Right"))
            {
                // The arrow keys step through the file list, with Right for the next file and Left
                // for the previous one.
                HandleMainCommands(MainCommands.nextfile, false);
            }

            else if (sCommand.Equals("Left"))
            {
                HandleMainCommands(MainCommands.prevfile, false);
            }
            else if (sCommand.Equals("Delete"))
            {
                HandleRemoveFiles();
            }
            else if (sCommand.Equals("Z"))
            {
                HandleMainCommands(MainCommands.undo, false);
            }
            else if (sCommand.Equals("OpenFile"))
            {
                HandleMainCommands(MainCommands.openfile, false);
            }
            else if (sCommand.Equals("OpenFolder"))
            {
                HandleMainCommands(MainCommands.openfolder, false);
            }
            else if (sCommand.Equals("S"))
            {
                HandleMainCommands(MainCommands.store, false);
            }
            else if (sCommand.Equals("SaveAs"))
            {
                HandleMainCommands(MainCommands.saveas, false);
            }
            else if (sCommand.Equals("RotateLeft"))
            {
                HandleMainCommands(MainCommands.rotate_l, false);
            }
            else if (sCommand.Equals("RotateRight"))
            {
                HandleMainCommands(MainCommands.rotate_r, false);
            }

            else if (sCommand.Equals("Plus"))
            {
                // Plus and Minus zoom in and out, B fits the image to the view, and A selects all.
                HandleMainCommands(MainCommands.zoom_plus, false);
            }
            else if (sCommand.Equals("Minus"))
            {
                HandleMainCommands(MainCommands.zoom_minus, false);
            }
            else if (sCommand.Equals("B"))
            {
                HandleMainCommands(MainCommands.zoom_fit, false);
            }
            else if (sCommand.Equals("A"))
            {
                HandleMainCommands(MainCommands.selectall, false);
            }
        }
        #endregion

    }
}

/*
 * Lets the user pick an image frame or overlay from a list of rendered previews. The two-argument
 * InitParams builds the controls, binds the list to m_aItems and reads the range of effect modes.
 * HandleShowForImageFrame or HandleShowForOverlay then stores the live handler and image processor
 * and calls LoadItems. LoadItems pushes the current mode to the handlers, clears the list and
 * starts a background worker. For each mode in the range, the worker renders a small preview,
 * skips frames whose inner shape does not fit the image, and adds each accepted item on the UI
 * thread. Setting SelectedFrame makes that item's mode current and sends it on; apply saves the
 * mode, and both apply and cancel drop the handlers and end the action.
 */
using Common;
using Common.Logging.Interfaces;
using Photooptimizer.classes;
using Photooptimizer.classes.utils;
using Photooptimizer.Interop.classes;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Photooptimizer.ToolMenuPanels
{
    /// <summary>
    /// Interaktionslogik für Frame_OverlayPanel.xaml
    /// </summary>
    public partial class Frame_OverlayPanel : UserControl, IMenuItemMainSubPanel
    {
        private ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        private int m_nUpdateIntervall = 250;

        /// <summary>
        /// Items shown in borderListBox. The worker fills it through the dispatcher, and LoadItems
        /// clears it before each new run.
        /// </summary>
        private ObservableCollection<ImageAgeListBoxItem> m_aItems = new ObservableCollection<ImageAgeListBoxItem>();
        
        private ILiveImageFrameActionHandler m_LiveImageFrameActionHandler;
        private ILiveImageOverlayActionHandler m_LiveImageOverlayActionHandler;
        /// <summary>
        /// The default and range of effect modes come from the parameter info; the worker renders
        /// one candidate item for each mode from m_nButtonMinValue through m_nButtonMaxValue.
        /// </summary>
        private int m_nDefaultValue;
        private int m_nButtonMaxValue;
        private int m_nButtonMinValue;
        /// <summary>
        /// Current effect mode; SelectedFrame updates it, the handlers receive it and apply saves
        /// it.
        /// </summary>
        private int m_nActualButtonMode;
        private ImageAgeListBoxItem m_selectedFrame;
        private PO_ImageProcessorObject m_MainImageProcessor;
        private MainCommands m_MainCommand;
        private POBackgroundWorker m_imageResolverBackgroundWorker;
        /// <summary>
        /// Size argument for the preview processor that all list images are rendered from.
        /// </summary>
        private static int PREVIEWSIZE = 130; 


        public Frame_OverlayPanel()
        {
        }

        public int initPanel()
        {
            return MainWindow.S_OK;
        }

        public bool InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo, int nUserValue)
        {
            return true;
        }

        public void endInit()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ImageAgeListBoxItem SelectedFrame
        {
            get
            {
                return m_selectedFrame;
            }
            set
            {
                m_selectedFrame = value;
                // The event is raised with a null sender.
                if (PropertyChanged != null)
                {
                    PropertyChanged(null, new PropertyChangedEventArgs("SelectedFrame"));
                }
                // A null selection leaves the current mode unchanged and sends nothing.
                if (m_selectedFrame != null)
                {
                    m_nActualButtonMode = m_selectedFrame.EffectMode;
                    // Each selection forces an overlay update and a visual invalidation in
                    // whichever live handler is set.
                    HandleSendData(false, true, true);
                }
            }
        }

        private void startImageResolver(PO_ImageProcessorObject ParentImageProcessor)
        {
            // CancelAsync only asks the previous worker to stop; it ends at its next
            // CancellationPending check, and the new worker starts without waiting for it.
            if (m_imageResolverBackgroundWorker != null)
            {
                m_imageResolverBackgroundWorker.CancelAsync();
            }

            m_imageResolverBackgroundWorker = new POBackgroundWorker(false);
            m_imageResolverBackgroundWorker.WorkerSupportsCancellation = true;
            m_imageResolverBackgroundWorker.DoWork += new DoWorkEventHandler(M_imageResolverBackgroundWorker_DoWork);
            m_imageResolverBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(M_imageResolverBackgroundWorker_RunWorkerCompleted);

            // The worker receives its inputs as one object; Items refers to the same collection as
            // m_aItems, not a copy.
            ImageResolverBackgroundWorkerInput myImageResolverBackgroundWorkerInput = new ImageResolverBackgroundWorkerInput();
            myImageResolverBackgroundWorkerInput.Items = m_aItems;
            myImageResolverBackgroundWorkerInput.ParentImageProcessor = ParentImageProcessor;
            myImageResolverBackgroundWorkerInput.ButtonMinValue = m_nButtonMinValue;
            myImageResolverBackgroundWorkerInput.ButtonMaxValue = m_nButtonMaxValue;
            myImageResolverBackgroundWorkerInput.MyMainCommand = m_MainCommand;

            m_imageResolverBackgroundWorker.RunWorkerAsync(myImageResolverBackgroundWorkerInput);
        }

        private void M_imageResolverBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Selects the first item again once rendering finishes.
            borderListBox.SelectedIndex = 0;
            // A full collection plus a wait for pending finalizers frees memory from the many
            // bitmaps and preview processors released during rendering.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private class ImageResolverBackgroundWorkerInput {
            public PO_ImageProcessorObject ParentImageProcessor { get; set; }
            public int ButtonMinValue { get; set; }
            public int ButtonMaxValue { get; set; }
            public ObservableCollection<ImageAgeListBoxItem> Items { get; set; }
            public MainCommands MyMainCommand { get; set; }        
        }

        private void M_imageResolverBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            POBackgroundWorker worker = (POBackgroundWorker)sender;

            ImageResolverBackgroundWorkerInput input = (ImageResolverBackgroundWorkerInput)e.Argument;
            try
            {
                // All previews come from one reduced copy of the main image, and it is disposed
                // after the loop.
                using (var ParentImageProcessor = input.ParentImageProcessor.CreateImageProcessorPreview(PREVIEWSIZE))
                {
                    double nOriginalWidth = ParentImageProcessor.GetWidth();
                    double nOriginalHeight = ParentImageProcessor.GetHeight();
                    // "Square" means the width/height ratio is within 10% of 1; for example,
                    // 130x120 gives |1 - 1.083| = 0.083, which counts as square.
                    bool MainImageIsSquare = Math.Abs((1.0d - nOriginalWidth / nOriginalHeight)) < 0.1;
                    bool MainImageIsHorizontal = nOriginalWidth > nOriginalHeight;
                    // The range is inclusive, and for frames it starts at -1 because
                    // HandleShowForImageFrame sets the minimum.
                    for (int v = m_nButtonMinValue; v <= m_nButtonMaxValue; v++)
                    {
                        // Cancellation is checked before each mode and again before each add, so a
                        // cancelled run stops within one item.
                        if (worker.CancellationPending)
                        {
                            return;
                        }
                        try
                        {
                            ImageAgeListBoxItem myitem = new ImageAgeListBoxItem();

                            myitem.EffectMode = v;

                            // Negative modes and square images skip the shape test. The
                            // non-short-circuit | is harmless here because both operands are plain
                            // values.
                            bool bAccepted = ((myitem.EffectMode < 0) | MainImageIsSquare);
                            double nOverlayWidth = nOriginalWidth;
                            double nOverlayHeight = nOriginalHeight;
                            if (bAccepted == false)
                            {
                                double nFrameTop = 0;
                                double nFrameBottom = 0;
                                double nFrameLeft = 0;
                                double nFrameRight = 0;
                                // Frame margins and overlay size come back through the ref
                                // arguments; nOverlayWidth/Height start as the image size and are
                                // overwritten here.
                                ParentImageProcessor.ImageAgeGetFrameRect(myitem.EffectMode, ref nFrameTop, ref nFrameBottom, ref nFrameLeft, ref nFrameRight, ref nOverlayWidth, ref nOverlayHeight);
                                double nInnerWidth = (nOverlayWidth - nFrameLeft - nFrameRight);
                                double nInnerHeight = (nOverlayHeight - nFrameTop - nFrameBottom);

                                // A near-square inside area fits any image; otherwise its
                                // orientation must match the image. For example, for a 130x87
                                // image, an inner area of 100x60 is accepted and one of 60x100 is
                                // rejected.
                                if (Math.Abs((1.0d - nInnerWidth / nInnerHeight)) < 0.1)
                                {
                                    bAccepted = true;
                                }
                                else
                                {
                                    bAccepted = ((nInnerWidth > nInnerHeight) == MainImageIsHorizontal);
                                }
                            }
                            if (bAccepted)
                            {
                                if (input.MyMainCommand == MainCommands.image_frame)
                                {
                                    // Frame previews render the frame on a separate preview copy,
                                    // so the shared processor keeps its unframed picture for
                                    // PreviewImage below.
                                    using (var FrameOverlayImageProcessor = ParentImageProcessor.CreateImageProcessorPreview(-1))
                                    {
                                        FrameOverlayImageProcessor.DoCommand_6i((ulong)MainCommands.image_frame, 1, myitem.EffectMode, 0, 0, 0, 0, 0);
                                        myitem.EffectImage = common.copyImage(new ImageProcessorBitmapSource(FrameOverlayImageProcessor, Globals.PictureIdModified, FrameOverlayImageProcessor.GetWidth(), FrameOverlayImageProcessor.GetHeight()));
                                    }
                                }
                                if (input.MyMainCommand == MainCommands.image_overlay)
                                {
                                    // Overlay previews read a picture whose id is the overlay
                                    // offset plus the mode, with no command applied.
                                    myitem.EffectImage = common.copyImage(new ImageProcessorBitmapSource(ParentImageProcessor, Globals.PictureIdViewImageOverlayOffset + myitem.EffectMode, ParentImageProcessor.GetWidth(), ParentImageProcessor.GetHeight()));
                                }                                

                                myitem.PreviewImage = common.copyImage(new ImageProcessorBitmapSource(ParentImageProcessor, Globals.PictureIdOriginal, ParentImageProcessor.GetWidth(), ParentImageProcessor.GetHeight()));

                                // PreviewImage is stretched to the overlay size reported for the
                                // frame. For example, 130x87 scaled to 150x100 gives factors of
                                // about 1.154 and 1.149. Accepted items that skipped the shape
                                // test keep the image size, so their factors are 1.
                                if ((input.MyMainCommand == MainCommands.image_frame) && (nOverlayWidth >= 1) && (nOverlayHeight >= 1))
                                {
                                    // resize per Pixel !
                                    var transformBitmap = new TransformedBitmap(myitem.PreviewImage, new ScaleTransform(nOverlayWidth / myitem.PreviewImage.PixelWidth, nOverlayHeight / myitem.PreviewImage.PixelHeight));
                                    myitem.PreviewImage = new WriteableBitmap(transformBitmap);
                                    // Freezing makes the bitmap made on the worker thread usable
                                    // by the UI thread.
                                    myitem.PreviewImage.Freeze();
                                }

                                if (worker.CancellationPending)
                                {
                                    return;
                                }

                                // shows the image to the user
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    m_aItems.Add(myitem);
                                    borderListBox.SelectedIndex = 0;
                                }));
                            }
                        }
                        catch (Exception innerException)
                        {
                            // A failure in one mode is logged and that mode is skipped, so the
                            // remaining modes still load.
                            log.Exception(innerException);
                        }                        
                    }
                }
            }
            catch (Exception innerException)
            {
                // Failures outside a single mode, such as creating the preview processor, are
                // logged and end the run with whatever items were already added.
                log.Exception(innerException);
            }
        }

        public bool InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo)
        {
            // Controls are built here, so this overload must run before either HandleShow method.
            // The three-argument overload does nothing.
            InitializeComponent();

            borderListBox.DataContext = this;
            borderListBox.ItemsSource = m_aItems;
            m_MainCommand = command;
            m_nUpdateIntervall = ParamInfo.GetUpdateIntervall();

            // Exactly one integer parameter is required. A false GetIntValue keeps the previous
            // range and mode but still returns true.
            if (ParamInfo.GetIntValueCount() != 1)
            {
                return false;
            }

            try
            {
                int nDefaultValue = 0;
                int nMaxValue = 0;
                int nMinValue = 0;
                string btnText = "";
                if (ParamInfo.GetIntValue(0, ref btnText, ref nMinValue, ref nMaxValue, ref nDefaultValue) == true)
                {
                    m_nDefaultValue = nDefaultValue;
                    m_nButtonMaxValue = nMaxValue;
                    m_nButtonMinValue = nMinValue;
                    m_nActualButtonMode = nDefaultValue;
                }
            }
            catch (Exception handleException)
            {
                log.Exception(handleException);
                return false;
            }

            this.UpdateLayout();
            return true;
        }

        public void HandleShowForImageFrame(ILiveImageFrameActionHandler liveImageFrameActionHandler, PO_ImageProcessorObject ParentImageProcessor)
        {
            m_LiveImageFrameActionHandler = liveImageFrameActionHandler;
            m_MainImageProcessor = ParentImageProcessor;
            // Forcing the minimum and current mode to -1 makes the list begin with mode -1, which
            // always passes the shape test; the overlay path keeps the range from InitParams.
            m_nButtonMinValue = -1;
            m_nActualButtonMode = -1;

            LoadItems();
        }


        public void HandleShowForOverlay(ILiveImageOverlayActionHandler liveImageOverlayActionHandler, PO_ImageProcessorObject ParentImageProcessor)
        {
            m_LiveImageOverlayActionHandler = liveImageOverlayActionHandler;
            m_MainImageProcessor = ParentImageProcessor;

            LoadItems();
        }


        private void LoadItems()
        {
            // The current mode goes to the handlers before the list is cleared and the previews
            // are rebuilt.
            HandleSendData(true, true, true);
	        m_aItems.Clear();
            startImageResolver(m_MainImageProcessor);
        }

        private void HandleSendData(bool bSliderUpdate, bool bOverlayUpdate, bool bInvalidateVisual)
        {
            // Both handlers are called if both are set; only the frame handler receives the
            // overlay-update flag.
            if (m_LiveImageFrameActionHandler != null)
            {
                m_LiveImageFrameActionHandler.UpdateImageFrameAction(bOverlayUpdate, bInvalidateVisual, m_nActualButtonMode);
            }
            if (m_LiveImageOverlayActionHandler != null)
            {
                m_LiveImageOverlayActionHandler.UpdateImageOverlayAction(bInvalidateVisual, m_nActualButtonMode);
            }
        }

        private void OnApplyButtonClick(object sender, EventArgs e)
        {
            // The handlers are cleared first so that no later selection sends updates; the chosen
            // mode is then saved under the command's key before the action ends with false.
            m_LiveImageFrameActionHandler = null;
            m_LiveImageOverlayActionHandler = null;
            switch (m_MainCommand)
            {
                case MainCommands.image_overlay:
                    MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_IMAGEOVERLAY_OVERLAY, m_nActualButtonMode);
                    MainWindow.Instance.onEndImageOverlayAction(false, true);
                    break;

                case MainCommands.image_frame:
                    MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_IMAGEFRAME_FRAME, m_nActualButtonMode);
                    MainWindow.Instance.onEndImageFrameAction(false, true);
                    break;

                default:
                    break;
            }
        }

        public void cancelAction(bool bDefault, bool bUpdateImages)
        {
            // The worker is asked to stop and forgotten; the action ends with true and the
            // caller's image-update flag.
            if (m_imageResolverBackgroundWorker != null)
            {
                m_imageResolverBackgroundWorker.CancelAsync();
            }
            m_imageResolverBackgroundWorker = null;

            m_LiveImageFrameActionHandler = null;
            m_LiveImageOverlayActionHandler = null;

            switch (m_MainCommand)
            {
                case MainCommands.image_overlay:
                    MainWindow.Instance.onEndImageOverlayAction(true, bUpdateImages);
                    break;

                case MainCommands.image_frame:
                    MainWindow.Instance.onEndImageFrameAction(true, bUpdateImages);
                    break;

                default:
                    break;
            }
        }

        private void borderListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Marking the routed event handled stops it from bubbling to parent controls.
            e.Handled = true;
        }
    }
}

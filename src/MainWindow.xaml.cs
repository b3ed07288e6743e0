/*
 * Builds and runs the application's main window. The constructor publishes the window through the
 * static Instance property, loads the language-dependent label templates and hooks the language,
 * load and transition events. When the window initializes, it restores its stored position, size
 * and splitter proportions and keeps them on a monitor. When it loads, it adapts to short screens.
 * HandleDarkenEffect dims and blurs the work area while a modal step runs and sets the flag that
 * blocks closing, and the file list is handed out through the IFileListInfoProvider interface.
 */
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using Photooptimizer.classes;
using Photooptimizer.classes.utils;
using Photooptimizer.Interop.classes;
using Photooptimizer.ToolMenuPanels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Ash_Lang2;
using Ash_Lang2.Interop;

namespace Photooptimizer
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IMainWindow, IFileListInfoProvider, IRotationActionHandler, INotifyPropertyChanged
    {
        /// <summary>
        /// Each instance gets a logger for its own class from the shared logfile manager.
        /// </summary>
        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public const int S_OK = 0;

        #region Classvariables

        /// <summary>
        /// Typed view of the file list; the FileListBox property returns a fresh cast of
        /// FilesListBox instead of this field.
        /// </summary>
        private IFileListBox m_fileListBox = null;  //pointer to filelist
        private MenuItemData m_MenuItemData = null;   //toolmenu data (icons and shortcuts)

        //mouse cutting and drawing variables
        private CCutEditor m_CutEditor = null;	//editor for cut editing
        
        private CRotateEditor m_RotateEditor = null;//editor for rotate editing

        private RotatePanel m_RotatePanel = null;//editor for rotate editing

        private CHorizontalAlignEditor m_HorizontalAlignEditor = null;//editor for horizontal align editing
        private CPerspectiveEditor m_PerspectiveEditor = null;//editor for perspective alignment
        private CResizableImageEditor m_ResizableImageEditor = null;//editor for resize image
        private CRedEyeImageEditor m_RedEyeEditor = null;//editor for removing redeye
        private CBleachingImageEditor m_BleachingEditor = null;//editor for bleaching image
        private CRemoveSpotImageEditor m_RemoveSpotEditor = null;//editor for removing spots
        private CCloneAreaImageEditor m_CloneAreaEditor = null;//editor for clone area
        private CWatermarkImageEditor m_WatermarkEditor = null;//editor for manage watermark
        private CTextEditor m_TextEditor = null;//editor for adding text to photo
        private CImageAgeEditor m_ImageAgeEditor = null;//editor for movie style
        private CImageOverlayEditor m_ImageOverlayEditor = null;//editor for image overlays
        private CImageFrameEditor m_ImageFrameEditor = null; //editor for frames
        private bool m_bIsfirstStart = false;

        private CSingleImageEffectsEditor m_SingleImageEffectsEditor = null;  //editor for effects, brighteness, sharpen, optimize..
        private CMultiImageEffectsEditor m_MultiImageEffectsEditor = null; //editor to synchronize effects of multiple selected images
        /// <summary>
        /// Backing store for Instance: it is set in the constructor and cleared in the finalizer,
        /// so it refers to the most recently constructed window.
        /// </summary>
        private static MainWindow g_MainWindow = null;

        private bool m_bMultipleImagesSelected;
        private bool m_bBlockSelectionChange;
        private Peru.Uri m_SelectedImageUri;
        private bool m_bShownHandled;
        private bool m_bFileListBoxBeginInitCalled;
        private List<Peru.Uri> m_LastSelectedUris;
        private MainCommands m_ActualLiveActionCommand;
        private MainCommands m_BatchCommand;
        private MainCommands m_lastActionCommand;
        private PO_ImageProcessorObject m_ActualImageProcessor;
        private bool m_bBlockInputs;
        private bool m_bBlockClosing;
        private bool m_bClearFilelist;
        private string m_sInformationTranslationStringNoSelection;
        private string m_sInformationTranslationStringSingle;
        private string m_sInformationTranslationString;
        private toolModes m_nToolMode;
        private bool m_bAbortBatchProcessing;
        private bool m_bAllowedAddSubfolder;
        private bool m_bFileListAutoExpandedOnce;
        private System.Windows.Forms.Timer m_RecloseTimer;
        private long m_StartTimeTicks;
        private Photooptimizer.Controls.TabMenuItem m_TabItem;

        private int m_nBatchProcessingOptimizingLevel = -1;
        private double m_fFileListScaleValue = 100;
        private GridLength m_LastFirstRowLength = new GridLength(0.5, GridUnitType.Star);
        private GridLength m_LastFirstColumnLength = new GridLength(0.5, GridUnitType.Star);
        private Random m_SeedRandomizer = new Random();
        /// <summary>
        /// -1 marks that no splitter position has been recorded yet; the constructor resets it to
        /// -1.
        /// </summary>
        private double m_lastGridSplitterY = -1;
        private int m_nUserToolMin = 6;
        private int m_nUserToolMax = 10;

        #endregion //Classvariables

        /// <summary>
        /// Returns null until a MainWindow constructor has run.
        /// </summary>
        public static MainWindow Instance
        {
            get
            {
                return g_MainWindow;
            }
        }

        /// <summary>
        /// The order matters here: g_MainWindow must be set before the calls that go through
        /// Instance (LoadInt, getBindingFromCommand), and InitializeComponent must run before any
        /// named XAML element such as mainPictureProgressIndicator or storeButton is touched.
        /// </summary>
        public MainWindow()
        {
            m_StartTimeTicks = DateTime.Now.Ticks;
            m_MenuItemData = new MenuItemData();
            m_MenuItemData.Init();
            MainWindow.g_MainWindow = this;
            InitializeComponent();
            m_nToolMode = toolModes.tm_normal;
            m_bMultipleImagesSelected = false;  //no image is selected..
            // Only a stored value of exactly 1 enables adding subfolders, and the default is 1. A
            // stored 0 or 2 gives false.
            m_bAllowedAddSubfolder = (MainWindow.Instance.LoadInt(Globals.REG_ADDSUBFOLDER,1)==1);
            mainPictureProgressIndicator.Visibility = Visibility.Collapsed;

            // Fills the three label templates now so the information label has text before the
            // first language change.
            this.initializeInformationString();

            m_lastGridSplitterY = -1;

            AshLangManager.LanguageChanged += new EventHandler(AshLangManager_LanguageChanged);

            this.Loaded += MainWindow_Loaded;

            (this.Resources["ImageChangedTransition"] as Storyboard).Completed += MainWindow_Completed;

            Title = Codeman.ApplicationName;
           
            dragFilesHere.Init();   //register GUI-References for drag & drop and plugin detection


            storeButton.Content = Globals.GetMenuTranslationObject(Photooptimizer.classes.MainCommands.store, storeButton, Button.ContentProperty);

            // In the designer the command binding is skipped; a designer host has no running
            // application behind Instance.
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                storeButton.SetBinding(Button.IsEnabledProperty, Instance.getBindingFromCommand(Photooptimizer.classes.MainCommands.store));
            }
        }

        ~MainWindow()
        {
            g_MainWindow = null;

        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when at least one handler is subscribed.
        /// </summary>
        private void propertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// There are three templates with %ITEMS% and %SELECTED% placeholders, one for several
        /// selected files, one for a single file and one for none. updateInformationLabel works
        /// from these fields, so they are reloaded whenever the language changes.
        /// </summary>
        private void initializeInformationString()
        {
            m_sInformationTranslationString = Ash_Lang2.Interop.Lang._("Photooptimizer.MainWindow.InformationLabel", "Files in folder %ITEMS% / %SELECTED% files selected");
            m_sInformationTranslationStringSingle = Ash_Lang2.Interop.Lang._("Photooptimizer.MainWindow.InformationLabel.Single", "Files in folder %ITEMS% / one file selected");
            m_sInformationTranslationStringNoSelection = Ash_Lang2.Interop.Lang._("Photooptimizer.MainWindow.InformationLabel.NoSelection", "Files in folder %ITEMS% / no files selected");
        }

        /// <summary>
        /// The templates are reloaded before updateInformationLabel runs, so the label is rebuilt
        /// from the new language's text and not from the old strings.
        /// </summary>
        void AshLangManager_LanguageChanged(object sender, EventArgs e)
        {
            this.initializeInformationString();
            this.updateInformationLabel();
            mainView.InvalidateVisual();
        }

        void  MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            titleLogoImage.Source = new BitmapImage(new System.Uri("/Resources/TopBarLogoLeft.png", UriKind.Relative));
            
            // On monitors shorter than 800 pixels the XAML minimum size could keep the window
            // taller than the screen. The minimums are dropped so the 750-pixel height can apply,
            // and the tool menu row is kept at least 80 pixels high.
            if (common.GetMonitorHeight() < 800)
            {
                this.MinHeight = 0; //no more height limitation
                this.MinWidth = 0;  //no more width limitation

                this.Height = 750;  //set to smaller size
                FirstRow.MinHeight = 80;    // limit toolmenu

            }
            // Calls the splitter's double-click handler directly with null sender and arguments,
            // so that handler must not depend on either of them.
            this.TopGridSplitter_MouseDoubleClick(null, null);
            // The auto-expand flag is cleared after the splitter call so the file list can still
            // auto-expand once later.
            m_bFileListAutoExpandedOnce = false;

        }
        #region MainPicture blend and displaychange animation

        /// <summary>
        /// Once the image transition storyboard finishes, the cached image used during the blend is
        /// no longer shown, so its source is released.
        /// </summary>
        void MainWindow_Completed(object sender, EventArgs e)
        {
            this.mainViewCachedImage.Source = null;
        }

        #endregion MainPicture blend and displaychange animation
        #region MainWindow

        void Window_Initialized(object sender, EventArgs e)
        {
            try
            {
                // The fallback position is the primary monitor's top-left corner, or (0,0) if no
                // monitor information is returned.
                int nX = 0;
                int nY = 0;
                SystemInformation.MonitorInformation info = SystemInformation.GetPrimaryMonitorInformation();
                if (info != null)
                {
                    System.Drawing.Rectangle r = info.VirtualBounds;
                    nX = r.Left;
                    nY = r.Top;
                }

                nX = PoApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_X, nX);
                nY = PoApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_Y, nY);
                int nWidth = PoApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_WIDTH, 1024);
                int nHeight = PoApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_HEIGHT, 768);
                // Unlike the subfolder setting, any nonzero stored value means maximized here, and
                // the default of 1 starts the window maximized.
                bool bMaximized = PoApp.Instance.LoadInt(Globals.REG_WINDOW_MAXIMIZED, 1) != 0;


                // Stored coordinates may point at a monitor that is no longer connected, so they
                // are clamped before use.
                MainWindow.correctWindowCoordinates(ref nX, ref nY, ref nWidth, ref nHeight);

                this.Left = nX;
                this.Top = nY;
                this.Width = nWidth;
                this.Height = nHeight;
                // The normal bounds are applied first and the window is maximized afterwards, so
                // those bounds stay as the window's size and position underneath the maximized
                // state.
                if (bMaximized) this.WindowState = System.Windows.WindowState.Maximized;

                // Proportions are stored as whole percentages and become star weights. For
                // example, the defaults 60 and 20 become 0.6* for the first row and 0.2* for the
                // first column.
                double fFirstRowHeight = PoApp.Instance.LoadInt(Globals.REG_FIRSTROWHEIGHT, 60) / 100.0;
                double fFirstColumnWidth = PoApp.Instance.LoadInt(Globals.REG_FIRSTCOLUMNWIDTH, 20) / 100.0;
                
                this.FirstColumn.Width = new GridLength(fFirstColumnWidth, GridUnitType.Star);
                this.FirstRow.Height = new System.Windows.GridLength(fFirstRowHeight, System.Windows.GridUnitType.Star);
            }
            catch (Exception ) { }
        }


        /// <summary>
        /// correctWindowCoordinates
        /// ensures that the window size and position is valid and calculates correct auto values if nessesary
        /// </summary>
        /// <param name="nX"></param>
        /// <param name="nY"></param>
        /// <param name="nWidth"></param>
        /// <param name="nHeight"></param>
        private static void correctWindowCoordinates(ref int nX, ref int nY, ref int nWidth,ref int nHeight)
        {
            // The window's center decides which monitor it belongs to. For example, on a single
            // 1920x1080 monitor, X=1200, Y=100, 1024x768 gives the center (1712,484), which is
            // inside. X and Y stay the same, the width becomes min(1024, 1920-1200)=720 and the
            // height stays min(768, 1080-100)=768.
            System.Windows.Point ptCenter = new System.Windows.Point(nX + (nWidth / 2.0), nY + (nHeight / 2.0));
            int nMonitors = SystemInformation.GetMonitorCount();
            for (int i = 0; i < nMonitors; i++)
            {
                SystemInformation.MonitorInformation mInfo=SystemInformation.GetMonitorInformationByIndex(i);
                if (mInfo != null)
                {
                    System.Drawing.Rectangle r=mInfo.VirtualBounds;
                    if (r.Contains((int)ptCenter.X,(int)ptCenter.Y))
                    {
                        //this screen conatins the window center... set x and y accordingly
                        nX = Math.Max(nX,r.Left);
                        // The left and top edges are pulled onto the monitor first, and the size
                        // is then trimmed against the adjusted origin.
                        nY = Math.Max(nY, r.Top);
                        nWidth = Math.Min(nWidth, (r.Right - nX));
                        nHeight = Math.Min(nHeight, (r.Bottom - nY));
                        return;
                    }
                }
            }
            // No monitor contains the center, so the window falls back to 1024x768 at the primary
            // monitor's origin.
            nX = 0;
            nY = 0;
            nWidth = 1024;
            nHeight = 768;
            SystemInformation.MonitorInformation info = SystemInformation.GetPrimaryMonitorInformation();
            if (info != null)
            {
                System.Drawing.Rectangle r = info.VirtualBounds;
                nX = r.Left;
                nY = r.Top;
            }

        }

        #endregion //MainWindow

        #region properties
        //ashInet property
        WindowInteropHelper m_ashInetWindowInteropHelper = null;
        public WindowInteropHelper AshInetInteropWindow
        {
            get
            {
                // Created once on first access and reused afterwards; its Handle stays zero until
                // the window's native source exists.
                if (m_ashInetWindowInteropHelper==null)
                    m_ashInetWindowInteropHelper = new WindowInteropHelper(this);
                return m_ashInetWindowInteropHelper;
            }
        }

        #endregion //properties
        #region DarkenEffect
        public void HandleDarkenEffect(bool bEnable) {
			// Closing is blocked for exactly as long as the darken effect is shown.
			m_bBlockClosing = bEnable;

            if (bEnable)
            {
                // The four overlay rectangles cover the work area while the viewer, the file list
                // and the control grid are blurred, and the main menu is disabled so no command
                // can start meanwhile.
                this.darkenRectViewer.Visibility = Visibility.Visible;
                this.darkenRect2.Visibility = Visibility.Visible;

                this.darkenRect3.Visibility = Visibility.Visible;
                this.darkenRect5.Visibility = Visibility.Visible;

                this.multiPictureViewer.Effect = new System.Windows.Media.Effects.BlurEffect();
                this.FilesListBox.Effect = new System.Windows.Media.Effects.BlurEffect();
                this.generalControlGrid.Effect = new System.Windows.Media.Effects.BlurEffect();
                mainMenu.IsEnabled = false;
            }
            else
            {
                // The overlays are set to Hidden rather than Collapsed, so they keep their layout
                // space and showing them again does not shift the layout.
                this.darkenRectViewer.Visibility = Visibility.Hidden;
                this.darkenRect2.Visibility = Visibility.Hidden;

                this.darkenRect3.Visibility = Visibility.Hidden;
                this.darkenRect5.Visibility = Visibility.Hidden;


                this.multiPictureViewer.Effect = null;
                this.FilesListBox.Effect = null;
                this.generalControlGrid.Effect = null;
                mainMenu.IsEnabled = true;
                // After the modal step ends, this window is activated again so it regains focus.
                this.Activate();
            }
        }
        #endregion //DarkenEffect
        #region IFileListInfoProvider
        public IFileListBox FileListBox
        {
            // The `as` cast yields null if the named list control does not implement IFileListBox.
            get { return FilesListBox as IFileListBox; }
        }

        #endregion //IFileListInfoProvider
    }
}

/*
 * Edits a text overlay's settings through a data-bound WatermarkWindowData object and previews
 * them through a live text handler. The settings are text, image path, font family, color, opacity
 * and bold, italic and underline flags. setActionHandler is the entry point: it builds the
 * controls, loads the saved settings while updates are blocked, then sends one preview. After
 * that, every property change on the data object restarts a 250 ms timer whose tick sends a single
 * update. Apply validates and saves before ending the action, cancel ends it without saving, and
 * both stop the timer and drop the handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Photooptimizer.classes;
using Photooptimizer.Interop.classes;
using System.Windows.Threading;
using Peru;
using Photooptimizer.classes.utils;
using System.ComponentModel;

namespace Photooptimizer.ToolMenuPanels
{   
    public partial class TextPanel : UserControl, IMenuItemMainSubPanel
    {
        private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Fixed debounce delay in milliseconds; unlike the other panels, it is not read from
        /// parameters.
        /// </summary>
        private int m_nUpdateIntervall = 250;
        /// <summary>
        /// Opacity restored by the reset button. It differs from the 50 used when nothing is
        /// stored.
        /// </summary>
        private int m_nOpacityDefaultValue = 90;
        private ILiveTextActionHandler m_LiveTextActionHandler;
        private DispatcherTimer m_Timer;
        /// <summary>
        /// True while setActionHandler loads stored values, so the property changes that loading
        /// causes send no preview.
        /// </summary>
        private bool m_bBlocked;
        /// <summary>
        /// Bound as the DataContext; its PropertyChanged event drives the debounce.
        /// </summary>
        private WatermarkWindowData m_data;

        public TextPanel()
        {
        }
        private void initControls()
        {
            try
            {
                Value1Slider.Visibility = Visibility.Visible;
                Value1Slider.Visibility = Visibility.Visible;
                Value1Label.Visibility = Visibility.Visible;
                OpacityResetButton.Visibility = Visibility.Visible;
                Value1Label.Content = Ash_Lang2.Interop.Lang._("Photooptimizer.Param.Transparency", "Transparency");
                Value1Slider.Minimum = 0;
                Value1Slider.Maximum = 100;
                Value1Slider.SmallChange = 1;
                Value1Slider.LargeChange = 1;
                Value1Slider.TickFrequency = 1;
                Value1Slider.IsSnapToTickEnabled = true;

                // Set here, but setActionHandler later overwrites it with the stored or default
                // opacity.
                m_data.Opacity = m_nOpacityDefaultValue;

            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }

        private string getDefaultText()
        {
            return Ash_Lang2.Interop.Lang._("Photooptimizer.OverlayPopupWindow.PlaceYourOwnText", "Place your own text here.");
        }

        public int setActionHandler(ILiveTextActionHandler liveTextActionHandler)
        {
            InitializeComponent();
            m_data = new WatermarkWindowData();
            m_data.PropertyChanged += dataPropertyChanged;
            this.DataContext = m_data;

            this.UpdateLayout();
            m_bBlocked = true;
            initControls();
            m_LiveTextActionHandler = liveTextActionHandler;

            // Get user data
            m_data.UserText = MainWindow.Instance.LoadString(Globals.REG_WATERMARK_TEXT, getDefaultText());
            String userUri = MainWindow.Instance.LoadString(Globals.REG_WATERMARK_URI, "");
            if (userUri != null && userUri.Length > 0)
                m_data.UserUri = Pathes.NativePathToUri(userUri);
            // If the referenced file is missing, the path is dropped and an empty text is replaced
            // by the placeholder, so a missing image does not leave the overlay with nothing.
            if (!Peru.System.FileExists(m_data.UserUri))
            { 
                m_data.UserUri = null;
                if (m_data.UserText.Length == 0)
                    m_data.UserText = getDefaultText();
            }
            // Get font name
            String fontName = MainWindow.Instance.LoadString(Globals.REG_WATERMARK_FONTNAME, "");
            // An empty stored name falls back to the first available font family.
            if (!fontName.Equals(""))
                m_data.SelectedFontFamily = new FontFamily(fontName);
            else
                m_data.SelectedFontFamily = m_data.AvailiableFontFamilies.ToArray()[0];
            // Get font color
            int nFontColor = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_FONTCOLOR, 0);
            // Unpacks the stored ARGB int, with alpha in the top byte. A missing value gives 0,
            // which is transparent black, and the picker is then set to the same color.
            m_data.FontColor = System.Drawing.Color.FromArgb((Byte)((nFontColor >> 24) & 0xFF), (Byte)((nFontColor >> 16) & 0xFF), (Byte)((nFontColor >> 8) & 0xFF), (Byte)(nFontColor & 0xFF));
            colorPicker.SelectedColor = Color.FromArgb(m_data.FontColor.A, m_data.FontColor.R, m_data.FontColor.G, m_data.FontColor.B);
            // Get opacity
            m_data.Opacity = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_OPACITY, 50); 
            // Get font style
            int nFontStyle = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_FONTSTYLE, 0);
            // Font style is a set of flags. Each flag is tested with AND here, and getFontStyle
            // builds the same value on apply.
            m_data.BoldChecked = ((nFontStyle & (int)fontStyle.BOLD) != 0);
            m_data.ItalicChecked = ((nFontStyle & (int)fontStyle.ITALIC) != 0);
            m_data.UnderlineChecked = ((nFontStyle & (int)fontStyle.UNDERLINE) != 0);

            // The timer is created only after the stored values are set, so on a first call the
            // property changes raised while loading find no timer and schedule nothing.
            m_Timer = new DispatcherTimer();
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
            m_Timer.Tick += dispatcherTimer_Tick;

            m_bBlocked = false;
            // Sends one immediate preview with bReloadImagePosition true; later timer-driven
            // updates pass false.
            handleUpdateImage(true);
            return 0;
        }
        private void handleUpdateImage(bool bReloadImagePosition)
        {
            // Skipped while loading. Otherwise the handler must be set, which holds as long as the
            // timer is alive.
            if (m_bBlocked)
            {
                return;
            }
            int nFontStyle = getFontStyle();
            // Opacity goes through common.roundToInt, and the color is sent as its packed ARGB
            // int.
            m_LiveTextActionHandler.UpdateTextAction(watermarkMode.TEXT, m_data.UserUri, m_data.UserText, m_data.SelectedFontFamily.Source, nFontStyle, m_data.FontColor.ToArgb(), common.roundToInt(m_data.Opacity), true, bReloadImagePosition, true);
        }

        public int initPanel()
        {
            InitializeComponent();
            UpdateLayout();
            return 0;
        }

        private int getFontStyle()
        {
            // Sums the flag values of the checked styles; this is the value stored on apply and
            // decoded with AND when loading.
            return (m_data.BoldChecked ? (int)fontStyle.BOLD : 0) +
                (m_data.ItalicChecked ? (int)fontStyle.ITALIC : 0) +
                (m_data.UnderlineChecked ? (int)fontStyle.UNDERLINE : 0);
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopping makes the timer one-shot; the next property change starts it again.
            if (m_Timer != null)
                m_Timer.Stop();

            handleUpdateImage(false);
        }

        private bool CheckValues()
        {
            // An empty text shows a modal error and keeps the panel open.
            if (m_data.UserText.Length == 0)
            {
                string sMessage = Ash_Lang2.Interop.Lang._("Photooptimizer.Mainwindow.WatermarkTextMissing.Message", "Please enter some text.");
                Photooptimizer.Dialogs.POMessagebox messageBox = new Photooptimizer.Dialogs.POMessagebox(
                    Ash_Lang2.Interop.Lang._("Photooptimizer.Mainwindow.WatermarkTextMissing.Caption", "Error"),
                    sMessage,
                    Photooptimizer.Dialogs.POMessagebox.MessageImage.Error,
                    Photooptimizer.Dialogs.POMessagebox.MessageButton.OK, "");
                messageBox.HandleShowModal();
                return false;
            }
            return true;
        }

        private void dataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_Timer != null)
            {
                // Any property change restarts the 250 ms countdown. Typing five characters 100 ms
                // apart gives one update 250 ms after the last key.
                m_Timer.Stop();
                m_Timer.Start();
            }
        }
        private void OpacityResetButton_Click(object sender, EventArgs e)
        {
            m_data.Opacity = m_nOpacityDefaultValue;
        }

        private void OnApplyButtonClick(object sender, EventArgs e)
        {
            // Nothing is saved or closed while the text is empty.
            if (!CheckValues())
            {
                return;
            }
            // Store values in registry
            MainWindow.Instance.StoreString(Globals.REG_WATERMARK_TEXT, m_data.UserText);
            MainWindow.Instance.StoreString(Globals.REG_WATERMARK_FONTNAME, m_data.SelectedFontFamily.Source);
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_FONTCOLOR, m_data.FontColor.ToArgb());
            // The cast drops any fraction of the opacity, while previews pass it through
            // common.roundToInt.
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_OPACITY, (int)m_data.Opacity);
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_FONTSTYLE, getFontStyle());
            // Close the window
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }
            m_LiveTextActionHandler = null;
            // Apply ends with false as the first argument, where cancel passes true.
            MainWindow.Instance.onEndTextAction(false, true);
        }
        public void cancelAction(bool bDefault, bool bUpdateImages)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }
            m_LiveTextActionHandler = null;
            MainWindow.Instance.onEndTextAction(true, bUpdateImages);
        }

        private void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            // A cleared picker falls back to opaque black.
            Color color = e.NewValue ?? Colors.Black;
            m_data.FontColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private void TextBoxResetButton_Click(object sender, EventArgs e)
        {
            m_data.UserText = getDefaultText();
        }

        private void fontFamilyListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the routed event handled stops it from bubbling up to parent elements.
            e.Handled = true;
        }

        #region IMenuItemMainSubPanel conformance
        // not implemented
        // just to be conform with the Interface IMenuItemMainSubPanel
        public bool InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo, int nUserValue)
        { return true; }
        public void endInit() { }
        #endregion
    }
}

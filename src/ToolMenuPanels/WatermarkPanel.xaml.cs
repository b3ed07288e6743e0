/*
 * Runs the live watermark editor panel. setActionHandler builds the controls, restores the last
 * settings from the main window's stored values and pushes a first preview through
 * ILiveWatermarkActionHandler. The settings live in a WatermarkWindowData object bound as
 * DataContext. Each property change on it restarts a 250 ms DispatcherTimer, and the tick sends
 * one preview update, so a burst of edits produces a single refresh. Mode switches and the
 * aspect-ratio checkbox update the preview at once. Apply validates the settings, stores them and
 * ends the action; cancelAction ends it without storing, and both stop the timer and drop the
 * handler before calling MainWindow.onEndWatermarkAction.
 */
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using Photooptimizer.classes;
using Photooptimizer.classes.utils;
using Photooptimizer.Dialogs;
using Photooptimizer.Interop.classes;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Photooptimizer.ToolMenuPanels
{
    /// <summary>
    /// Interaction logic for WatermarkPanel.xaml
    /// </summary>
    public partial class WatermarkPanel : System.Windows.Controls.UserControl, IMenuItemMainSubPanel
    {
        /// <summary>
        /// Receives the preview updates; set to null by Apply and cancelAction.
        /// </summary>
        private ILiveWatermarkActionHandler m_LiveWatermarkActionHandler;

        /// <summary>
        /// Debounce timer created at the end of setActionHandler; while it is null, data changes
        /// schedule nothing.
        /// </summary>
        DispatcherTimer m_Timer;

        /// <summary>
        /// Timer delay in milliseconds, set by initControls.
        /// </summary>
        int m_nUpdateIntervall;

        /// <summary>
        /// Current mode, text or image; it decides which controls are enabled and what CheckValues
        /// validates.
        /// </summary>
        watermarkMode m_nState;
        /// <summary>
        /// While true, handleUpdateImage does nothing. It stays set through the setup in
        /// setActionHandler, so control and data changes made there do not send previews built from
        /// half-loaded state.
        /// </summary>
        bool m_bBlocked;
        ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        WatermarkWindowData m_data;

        /// <summary>
        /// Opacity restored by the reset button and set by initControls.
        /// </summary>
        private int m_nOpacityDefaultValue = 50;

        /// <summary>
        /// The constructor does no work; InitializeComponent runs in setActionHandler, so the
        /// panel's controls exist only after that call.
        /// </summary>
        public WatermarkPanel()
        {
        }

        /// <summary>
        /// Configures the slider for whole steps from 0 to 100 and sets the default opacity; any
        /// exception is logged and setActionHandler carries on.
        /// </summary>
        private void initControls()
        {
            m_nUpdateIntervall = 250;

            try
            {
                Value1Slider.Visibility = Visibility.Visible;
                Value1Slider.Visibility = Visibility.Visible;
                Value1Label.Visibility = Visibility.Visible;
                OpacityResetButton.Visibility = Visibility.Visible;

                Value1Label.Content = Lang._("Photooptimizer.Param.Transparency", "Transparency");

                Value1Slider.Minimum = 0;
                Value1Slider.Maximum = 100;
                Value1Slider.SmallChange = 1;
                Value1Slider.LargeChange = 1;
                Value1Slider.TickFrequency = 1;
                Value1Slider.IsSnapToTickEnabled = true;

                // m_data already exists here because setActionHandler creates it first; the stored
                // opacity loaded later replaces this value.
                m_data.Opacity = m_nOpacityDefaultValue;
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }

        private string getDefaultText()
        {
            return Lang._("Photooptimizer.OverlayPopupWindow.PlaceYourOwnText", "Place your own text here.");
        }

        /// <summary>
        /// Must be called before the panel is used, and always returns 0. The order matters: data
        /// object and binding first, then blocking, defaults, handler, stored values, control
        /// states and the timer, and only then unblocking and a first update that reloads the image
        /// position.
        /// </summary>
        public int setActionHandler(ILiveWatermarkActionHandler liveWatermarkActionHandler)
        {
            InitializeComponent();
            m_data = new WatermarkWindowData();
            m_data.PropertyChanged += dataPropertyChanged;
            DataContext = m_data;
            UpdateLayout();

            m_bBlocked = true;

            initControls();

            m_LiveWatermarkActionHandler = liveWatermarkActionHandler;

            // The mode falls back to text when nothing was stored.
            m_nState = (watermarkMode)MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_STATE, (int)watermarkMode.text);

            m_data.UserText = MainWindow.Instance.LoadString(Globals.REG_WATERMARK_TEXT, getDefaultText());
            string sStringUri = MainWindow.Instance.LoadString(Globals.REG_WATERMARK_URI, "");
            if (sStringUri != null && sStringUri.Length > 0)
            {
                m_data.UserUri = Pathes.NativePathToUri(sStringUri);
            }

            // When FileExists reports false for the restored URI, the URI is dropped and the panel
            // switches to text mode, using the default text if the stored text is empty.
            if (Peru.System.FileExists(m_data.UserUri) == false)
            {
                m_data.UserUri = null;
                if (m_data.UserText.Length == 0)
                {
                    m_data.UserText = getDefaultText();
                }
                m_nState = watermarkMode.text;
            }

            string sFontName = MainWindow.Instance.LoadString(Globals.REG_WATERMARK_FONTNAME, "");
            if (sFontName.Equals("") == false)
            {
                m_data.SelectedFontFamily = new System.Windows.Media.FontFamily(sFontName);
            }
            else
            {
                // With no stored font name, the first available family is used.
                m_data.SelectedFontFamily = System.Linq.Enumerable.ToArray(m_data.AvailiableFontFamilies)[0];
            }

            int nFontColor = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_FONTCOLOR, 0);
            // The stored value is a packed ARGB int: 0xFF336699 gives A=255, R=0x33, G=0x66,
            // B=0x99. The colour picker is then set from the same four components.
            m_data.FontColor = System.Drawing.Color.FromArgb((byte)((nFontColor >> 24) & 0xFF), (byte)((nFontColor >> 16) & 0xFF), (byte)((nFontColor >> 8) & 0xFF), (byte)(nFontColor & 0xFF));
            colorPicker.SelectedColor = System.Windows.Media.Color.FromArgb(m_data.FontColor.A, m_data.FontColor.R, m_data.FontColor.G, m_data.FontColor.B);

            m_data.Opacity = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_OPACITY, 50);
            int nFontStyle = MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_FONTSTYLE, 0);
            // Style bits: 1 bold, 2 italic, 4 underline; a stored 5 means bold and underlined.
            m_data.BoldChecked = (nFontStyle & 0x1) != 0;
            m_data.ItalicChecked = (nFontStyle & 0x2) != 0;
            m_data.UnderlineChecked = (nFontStyle & 0x4) != 0;

            checkBoxAspectRatio.IsChecked = (MainWindow.Instance.LoadInt(Globals.REG_WATERMARK_ASPECTRATIO, 1) == 1);

            InitEnable();

            // Created only after the settings above are restored, so the property changes made
            // while restoring them do not start it.
            m_Timer = new DispatcherTimer();
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
            m_Timer.Tick += new EventHandler(dispatcherTimer_Tick);

            m_bBlocked = false;
            // Passing true asks the handler to reload the watermark position for this first
            // preview.
            handleUpdateImage(true);

            return 0;
        }

        /// <summary>
        /// Sends the full current settings to the handler. Keeping the aspect ratio is requested
        /// whenever text mode is active or the checkbox is ticked. A negative result shows an
        /// information box saying the image could not be loaded.
        /// </summary>
        void handleUpdateImage(bool bReloadImagePosition)
        {
            if (m_bBlocked)
            {
                return;
            }

            int fontStyle = getFontStyle();
            int nRet = m_LiveWatermarkActionHandler.UpdateWatermerkAction(
                m_nState, m_data.UserUri, m_data.UserText,
                m_data.SelectedFontFamily.Source, fontStyle, m_data.FontColor.ToArgb(), Photooptimizer.classes.utils.common.roundToInt(m_data.Opacity),
                radioButtonText.IsChecked.GetValueOrDefault() || checkBoxAspectRatio.IsChecked.GetValueOrDefault(), bReloadImagePosition, true);

            if (nRet < 0)
            {
                string sCaption = Lang._("Photooptimizer.Information.Title", "Information");
                string sMessage = Lang._("pop.loadImageInfo", "Could not load the image. It is possible that the file format is not supported.");

                new POMessagebox(sCaption, sMessage, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK, "").HandleShowModal();
            }

        }

        /// <summary>
        /// Packs the style checkboxes into the same bits that setActionHandler reads back; bold
        /// plus italic gives 0x01 | 0x02 = 3.
        /// </summary>
        private int getFontStyle()
        {
            int fontStyle = 0;
            if (m_data.BoldChecked)
            {
                fontStyle |= 0x01;
            }
            if (m_data.ItalicChecked)
            {
                fontStyle |= 0x02;
            }
            if (m_data.UnderlineChecked)
            {
                fontStyle |= 0x04;
            }

            return fontStyle;
        }

        /// <summary>
        /// Works as a one-shot: it stops the timer so only one preview follows a burst of changes,
        /// until the next data change starts the timer again.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (this.m_Timer != null)
            {
                this.m_Timer.Stop();
            }

            handleUpdateImage(false);
        }

        /// <summary>
        /// In image mode it requires a selected URI whose file still exists; in text mode it
        /// requires non-empty text. It shows an error box and returns false at the first failed
        /// check.
        /// </summary>
        private bool CheckValues()
        {
            if (m_nState == watermarkMode.image_path)
            {
                if (m_data.UserUri == null)
                {
                    string sMessage = Lang._("Photooptimizer.Mainwindow.WatermarkNoImage.Message", "Please select an image to continue.");
                    string title = Lang._("Photooptimizer.Mainwindow.WatermarkNoImage.Caption", "Error");

                    new POMessagebox(title, sMessage, POMessagebox.MessageImage.Error, POMessagebox.MessageButton.OK, "").HandleShowModal();
                    return false;
                }

                if (PoApp.Instance.FileExists(m_data.UserUri) == false)
                {
                    string sMessage = Lang._("Photooptimizer.Mainwindow.WatermarkInvalidImage.Message", "The selected image no longer exists.");
                    string title = Lang._("Photooptimizer.Mainwindow.WatermarkInvalidImage.Caption", "Error");

                    new POMessagebox(title, sMessage, POMessagebox.MessageImage.Error, POMessagebox.MessageButton.OK, "").HandleShowModal();
                    return false;
                }
            }
            else
            {
                if (m_data.UserText.Length == 0)
                {
                    string sMessage = Lang._("Photooptimizer.Mainwindow.WatermarkTextMissing.Message", "Please enter some text.");
                    string title = Lang._("Photooptimizer.Mainwindow.WatermarkTextMissing.Caption", "Error");

                    new POMessagebox(title, sMessage, POMessagebox.MessageImage.Error, POMessagebox.MessageButton.OK, "").HandleShowModal();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Selects the radio button for the restored mode; UpdateEnable then derives each control's
        /// enabled state from m_nState.
        /// </summary>
        private void InitEnable()
        {
            textBoxImage.IsEnabled = false;
            if (m_nState == watermarkMode.image_path)
            {
                radioButtonImage.IsChecked = true;
            }
            else
            {
                radioButtonText.IsChecked = true;
            }

            UpdateEnable();
        }

        /// <summary>
        /// Text, font, colour and style controls are enabled only in text mode, and the image path,
        /// aspect-ratio and browse controls only in image mode.
        /// </summary>
        private void UpdateEnable()
        {
            textBoxText.IsEnabled = (m_nState != watermarkMode.image_path);
            fontFamilyListBox.IsEnabled = (m_nState != watermarkMode.image_path);
            colorPicker.IsEnabled = (m_nState != watermarkMode.image_path);
            checkBoxBold.IsEnabled = (m_nState != watermarkMode.image_path);
            checkBoxItalic.IsEnabled = (m_nState != watermarkMode.image_path);
            checkBoxUnderline.IsEnabled = (m_nState != watermarkMode.image_path);

            textBoxImage.IsEnabled = (m_nState == watermarkMode.image_path);
            checkBoxAspectRatio.IsEnabled = (m_nState == watermarkMode.image_path);
            buttonBrowse.IsEnabled = (m_nState == watermarkMode.image_path);
        }

        /// <summary>
        /// Stores 1 when checked and 0 otherwise, then refreshes the preview at once without
        /// reloading the position.
        /// </summary>
        private void checkBoxAspectRatio_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_ASPECTRATIO, checkBoxAspectRatio.IsChecked != false ? 1 : 0);
            handleUpdateImage(false);
        }

        /// <summary>
        /// Stop followed by Start resets the interval, so the update fires 250 ms after the latest
        /// edit rather than after the first one.
        /// </summary>
        private void dataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.m_Timer != null)
            {
                this.m_Timer.Stop();
                this.m_Timer.Start();
            }
        }

        private void OpacityResetButton_Click(object sender, EventArgs e)
        {
            m_data.Opacity = m_nOpacityDefaultValue;
        }

        private void OnApplyButtonClick(Object sender, EventArgs e)
        {

            // Nothing is stored and the action is not ended when CheckValues fails.
            if (!CheckValues())
            {
                return;
            }

            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_STATE, (int)m_nState);
            MainWindow.Instance.StoreString(Globals.REG_WATERMARK_TEXT, m_data.UserText);
            // The image path is stored only when one is set; otherwise the previously stored path
            // stays in place.
            if (m_data.UserUri != null)
            {
                MainWindow.Instance.StoreString(Globals.REG_WATERMARK_URI, Pathes.UriToNativePath(m_data.UserUri));
            }
            MainWindow.Instance.StoreString(Globals.REG_WATERMARK_FONTNAME, m_data.SelectedFontFamily.Source);
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_FONTCOLOR, m_data.FontColor.ToArgb());
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_OPACITY, (int)m_data.Opacity);
            MainWindow.Instance.StoreInt(Globals.REG_WATERMARK_FONTSTYLE, getFontStyle());

            // The timer is stopped and released before the handler is cleared, so no pending tick
            // can call handleUpdateImage afterwards.
            if (this.m_Timer != null)
            {
                this.m_Timer.Stop();
                this.m_Timer = null;
            }
            m_LiveWatermarkActionHandler = null;

            // The first argument is false here and true in cancelAction; apart from storing the
            // settings, this is the only difference between the two exits.
            MainWindow.Instance.onEndWatermarkAction(false, true);
        }

        /// <summary>
        /// Ends the action without storing any settings; the update flag is passed through to the
        /// main window.
        /// </summary>
        public void cancelAction(bool bDefault, bool bUpdateImages)
        {
            if (this.m_Timer != null)
            {
                this.m_Timer.Stop();
                this.m_Timer = null;
            }
            m_LiveWatermarkActionHandler = null;

            MainWindow.Instance.onEndWatermarkAction(true, bUpdateImages);
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            dialog.InitialDirectory = MainWindow.Instance.LoadString(Globals.REG_WATERMARK_LASTFOLDER, "");
            dialog.Multiselect = false;
            dialog.ShowHelp = false;
            dialog.Filter = MainWindow.Instance.GetSupportedFileExtensionsLoad();

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filename = dialog.FileName;
                m_data.UserUri = Pathes.NativePathToUri(filename);

                // Remembers the chosen file's folder by cutting the file name off the full path:
                // "D:\img\logo.png" minus "logo.png" leaves "D:\img\".
                MainWindow.Instance.StoreString(Globals.REG_WATERMARK_LASTFOLDER, filename.Substring(0, filename.Length - dialog.SafeFileName.Length));
            }
        }

        private void radioButton_Click(object sender, RoutedEventArgs e)
        {
            // The mode follows the image radio button; any state other than the image button being
            // checked means text.
            m_nState = (radioButtonImage.IsChecked == true) ? watermarkMode.image_path : watermarkMode.text;
            UpdateEnable();
            handleUpdateImage(false);
        }

        private void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            // A cleared picker value is treated as black.
            System.Windows.Media.Color color = e.NewValue ?? System.Windows.Media.Colors.Black;
            m_data.FontColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private void TextBoxResetButton_Click(object sender, EventArgs e)
        {
            m_data.UserText = getDefaultText();
        }

        private void fontFamilyListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Marks the selection change as handled so it does not bubble to parent controls.
            e.Handled = true;
        }

        /// <summary>
        /// Interface member that does no work here, because setActionHandler performs the setup;
        /// InitParams likewise always returns true, and endInit is empty.
        /// </summary>
        public int initPanel()
        {
            //nop
            return 0;
        }

        public bool InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo, int nUserValue)
        {
            //nop
            return true;
        }

        public void endInit()
        {
            //nop
        }
    }
}

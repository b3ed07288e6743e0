/*
 * Runs the image age live action: InitParams reads up to four engine parameters and builds the
 * controls, and HandleShow fills the effect list, connects the editor and sends the starting
 * state. After that, each user change is sent to the editor with flags saying what changed. Slider
 * moves are debounced through a one-shot DispatcherTimer, while colour-mode and effect choices are
 * sent at once. Apply sends the final values, stores all four in the settings and ends the action;
 * cancel ends it without storing. Both drop the timer and the editor reference, so later events
 * send nothing.
 */
using Common.Logging.Interfaces;
using Photooptimizer.classes;
using Photooptimizer.classes.utils;
using Photooptimizer.Controls;
using Photooptimizer.Interop.classes;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Photooptimizer.ToolMenuPanels
{
    /// <summary>
    /// Image age: brightness and contrast sliders, colour mode buttons and a list of effect
    /// overlays, all taken from the engine's four parameters (brightness, contrast, colour mode,
    /// effect) and previewed through the image age editor.
    /// </summary>
    public partial class ImageAgePanel : UserControl, IMenuItemMainSubPanel
    {
        private ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        private static int PREVIEWSIZE = 130;

        private ILiveImageAgeActionHandler m_LiveImageAgeActionHandler;
        private ObservableCollection<ImageAgeListBoxItem> m_aItems = new ObservableCollection<ImageAgeListBoxItem>();
        /// <summary>
        /// Created in HandleShow and cleared by apply or cancel; while it is null, slider changes
        /// start no update.
        /// </summary>
        private DispatcherTimer m_Timer;
        private int m_nUpdateIntervall = 250;
        private int m_nColorMode;
        /// <summary>
        /// Stays -1 unless a fourth parameter is read, so no effect is selected.
        /// </summary>
        private int m_nEffectMode;
        private int m_nEffectMin;
        /// <summary>
        /// With min 0 and max -1, the effect loop in HandleShow runs zero times, so without a
        /// fourth parameter the list stays empty.
        /// </summary>
        private int m_nEffectMax;

        public ImageAgePanel()
        {
            InitializeComponent();
            effectListBox.ItemsSource = m_aItems;
            BrightnessSlider.SliderValueChanged += Slider_ValueChanged;
            ContrastSlider.SliderValueChanged += Slider_ValueChanged;
        }

        /// <summary>
        /// Resets all state first, so a second call keeps nothing from the previous command. An
        /// update interval of zero or less rejects the parameters before any control is filled.
        /// </summary>
        public bool InitParams(PO_CommandParamInfoObject ParamInfo)
        {
            ColorModePanel.Children.Clear();
            m_nColorMode = 0;
            m_nEffectMode = -1;
            m_nEffectMin = 0;
            m_nEffectMax = -1;

            m_nUpdateIntervall = ParamInfo.GetUpdateIntervall();
            if (m_nUpdateIntervall <= 0)
                return false;

            try
            {
                // Index 0 is brightness, 1 contrast, 2 colour mode and 3 the effect; further
                // parameters are ignored, and a parameter that cannot be read leaves its control
                // unconfigured.
                for (int i = 0; i < ParamInfo.GetIntValueCount() && i < 4; i++)
                {
                    int nValue = 0;
                    int nMax = 0;
                    int nMin = 0;
                    string sName = "";
                    if (!ParamInfo.GetIntValue(i, ref sName, ref nMin, ref nMax, ref nValue))
                        continue;
                    sName = Globals.TranslateLiveActionParam(sName);
                    switch (i)
                    {
                        case 0:
                            // The engine's value is passed as the default for the stored setting.
                            BrightnessSlider.setControlValues(sName, MainWindow.Instance.LoadInt(Globals.REG_IMAGEAGE_BRIGHTNESS, nValue), nMin, nMax);
                            BrightnessSlider.Visibility = Visibility.Visible;
                            break;
                        case 1:
                            ContrastSlider.setControlValues(sName, MainWindow.Instance.LoadInt(Globals.REG_IMAGEAGE_CONTRAST, nValue), nMin, nMax);
                            ContrastSlider.Visibility = Visibility.Visible;
                            break;
                        case 2:
                            ColorModeLabel.Content = sName;
                            m_nColorMode = MainWindow.Instance.LoadInt(Globals.REG_IMAGEAGE_COLORMODE, nValue);
                            // One toggle button per mode, numbered from 1: with min 0 and max 3,
                            // the buttons read 1 to 4 and carry modes 0 to 3. The button matching
                            // the current mode starts checked.
                            for (int v = nMin; v <= nMax; v++)
                            {
                                ImageAgeToggleButton button = new ImageAgeToggleButton();
                                button.ColorMode = v;
                                button.Content = (v - nMin + 1).ToString();
                                button.IsChecked = (v == m_nColorMode);
                                button.Click += ColorModeButton_Click;
                                ColorModePanel.Children.Add(button);
                            }
                            break;
                        default:
                            EffectLabel.Content = sName;
                            m_nEffectMode = MainWindow.Instance.LoadInt(Globals.REG_IMAGEAGE_BACKGROUND, nValue);
                            m_nEffectMin = nMin;
                            m_nEffectMax = nMax;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading rejects the whole set, even when some controls were
                // already configured.
                log.Exception(ex);
                return false;
            }

            this.UpdateLayout();
            return true;
        }

        public void HandleShow(ILiveImageAgeActionHandler liveImageAgeActionHandler, Peru.Uri pictureUri)
        {
            m_aItems.Clear();
            try
            {
                // The effect previews are drawn on a small copy of the picture; overlay ids are the
                // effect mode plus 1000, as in the editor.
                using (PO_ImageProcessorObject preview = pictureUri != null ? MainWindow.Instance.LoadEditImagePreviewMaxSize(pictureUri, PREVIEWSIZE) : null)
                {
                    BitmapSource previewImage = null;
                    if (preview != null)
                        previewImage = common.copyImage(new ImageProcessorBitmapSource(preview, Globals.PictureIdOriginal, preview.GetWidth(), preview.GetHeight()));
                    for (int v = m_nEffectMin; v <= m_nEffectMax; v++)
                    {
                        ImageAgeListBoxItem item = new ImageAgeListBoxItem();
                        item.EffectMode = v;
                        item.PreviewImage = previewImage;
                        // Negative effect modes get only the plain preview, with no effect image.
                        if (preview != null && v >= 0)
                            item.EffectImage = common.copyImage(new ImageProcessorBitmapSource(preview, Globals.PictureIdViewImageBackgroundOffset + v, preview.GetWidth(), preview.GetHeight()));
                        m_aItems.Add(item);
                        // The editor reference is set only after this loop, and the full update at
                        // the end sends the effect mode in any case.
                        if (v == m_nEffectMode)
                            effectListBox.SelectedItem = item;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

            m_LiveImageAgeActionHandler = liveImageAgeActionHandler;
            // The timer is created but not started; the first slider change starts it.
            m_Timer = new DispatcherTimer();
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
            m_Timer.Tick += dispatcherTimer_Tick;

            // All three flags are set, so the editor receives the complete starting state.
            HandleSendData(true, true, true);
        }

        /// <summary>
        /// Clamps to the slider's range and truncates: 12.7 in 0..100 gives 12, and 130 gives 100.
        /// </summary>
        private static int GetSliderValue(ValueSliderControl slider)
        {
            return (int)Math.Max(slider.Minimum, Math.Min(slider.Maximum, slider.Value));
        }

        private void HandleSendData(bool bSliderUpdate, bool bOverlayUpdate, bool bInvalidateVisual)
        {
            if (m_LiveImageAgeActionHandler != null)
                m_LiveImageAgeActionHandler.UpdateImageAgeAction(bSliderUpdate, bOverlayUpdate, bInvalidateVisual,
                    GetSliderValue(BrightnessSlider), GetSliderValue(ContrastSlider), m_nColorMode, m_nEffectMode);
        }

        /// <summary>
        /// Stopping here makes the timer one-shot: one update per pause in slider movement.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (m_Timer != null)
                m_Timer.Stop();
            HandleSendData(true, false, true);
        }

        /// <summary>
        /// Restarting on every change means the update is sent only once the sliders have been
        /// still for the interval, for example 250 ms after the last move.
        /// </summary>
        private void Slider_ValueChanged()
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        /// <summary>
        /// Only the clicked mode's button stays checked, so exactly one mode appears selected.
        /// </summary>
        private void ColorModeButton_Click(object sender, RoutedEventArgs e)
        {
            m_nColorMode = ((ImageAgeToggleButton)sender).ColorMode;
            foreach (ImageAgeToggleButton button in ColorModePanel.Children)
                button.IsChecked = (button.ColorMode == m_nColorMode);
            HandleSendData(true, false, true);
        }

        private void effectListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Kept from the tool menu's own list, which would take it for its selection.
            e.Handled = true;
            ImageAgeListBoxItem item = effectListBox.SelectedItem as ImageAgeListBoxItem;
            if (item == null)
                return;
            m_nEffectMode = item.EffectMode;
            HandleSendData(false, true, true);
        }

        private void OnApplyButtonClick(object sender, EventArgs e)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }
            // A slider change still waiting for the timer reaches the editor before it applies.
            HandleSendData(true, false, false);
            MainWindow.Instance.StoreInt(Globals.REG_IMAGEAGE_BRIGHTNESS, GetSliderValue(BrightnessSlider));
            MainWindow.Instance.StoreInt(Globals.REG_IMAGEAGE_CONTRAST, GetSliderValue(ContrastSlider));
            MainWindow.Instance.StoreInt(Globals.REG_IMAGEAGE_COLORMODE, m_nColorMode);
            MainWindow.Instance.StoreInt(Globals.REG_IMAGEAGE_BACKGROUND, m_nEffectMode);
            // Cleared before the action ends, so no event raised while it closes can reach the
            // editor.
            m_LiveImageAgeActionHandler = null;
            MainWindow.Instance.onEndImageAgeAction(false, true);
        }

        public void cancelAction(bool bDefault, bool bUpdateImages)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }
            m_LiveImageAgeActionHandler = null;
            // true marks a cancel. Nothing is stored, so the next InitParams loads the earlier
            // settings again.
            MainWindow.Instance.onEndImageAgeAction(true, bUpdateImages);
        }

        public int initPanel()
        {
            return MainWindow.S_OK;
        }

        /// <summary>
        /// The interface overload does nothing; the panel is set up by the one-parameter
        /// InitParams.
        /// </summary>
        public bool InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo, int nUserValue)
        {
            return true;
        }

        public void endInit()
        {
        }
    }
}

/*
 * Shows up to seven value sliders, an optional check box and an optional text field, built from a
 * parameter description, and pushes their values to the main window's live action. InitParams must
 * run first: it loads the component, reads how many int, bool and string parameters there are, and
 * fills the matching controls. HandleShow then creates a dispatcher timer with the configured
 * interval. Slider moves restart that timer, so values are sent once the slider rests, while check
 * box and text edits send at once. Cancel and apply both drop the timer and end the live action
 * through the main window.
 */
namespace Photooptimizer.ToolMenuPanels
{
    public partial class ValueSliderPanel : System.Windows.Controls.UserControl, IMenuItemMainSubPanel
    {
        /// <summary>
        /// The constructor does no work; InitializeComponent runs in InitParams, so the named
        /// controls exist only after InitParams has been called.
        /// </summary>
        public ValueSliderPanel() { }

        /// <summary>
        /// Returns false when the description is unusable or a read throws, and the exception is
        /// logged. Fields and controls already set before that point keep their state. Int
        /// parameter index 0 reaches Value1Slider through the default branch, and indexes 1 to 6
        /// map to Value2Slider through Value7Slider.
        /// </summary>
        public bool InitParams(Photooptimizer.Interop.classes.PO_CommandParamInfoObject ParamInfo)
        {
            m_bResult = false;
            m_sHelpId = "";
            InitializeComponent();
            m_nParamIntCount = 0;
            m_nUpdateIntervall = 100;
            m_aDefaultIntValues.Initialize();
            m_DefaultBoolValue = false;
            m_DefaultStringValue = "";
            // The optional controls start hidden and are shown only when a bool or string
            // parameter is found below.
            ValueLabel.Visibility = System.Windows.Visibility.Collapsed;
            ValueTextBox.Visibility = System.Windows.Visibility.Collapsed;
            ValueCheckBox.Visibility = System.Windows.Visibility.Collapsed;
            m_nRowCount = 1;
            m_nParamIntCount = 0;
            m_nParamBoolCount = 0;
            m_nParamStringCount = 0;
            this.UpdateLayout();
            int nUpdateIntervall = ParamInfo.GetUpdateIntervall();
            m_nParamIntCount = ParamInfo.GetIntValueCount();
            m_nParamBoolCount = ParamInfo.GetBoolValueCount();
            m_nParamStringCount = ParamInfo.GetStringValueCount();
            // && binds tighter than ||, so this fails when the interval is not positive or when
            // all three counts are zero; an interval of 100 with counts 0, 0, 1 passes.
            if (nUpdateIntervall <= 0 || m_nParamIntCount <= 0 && m_nParamStringCount <= 0 && m_nParamBoolCount <= 0)
            {
                return false;
            }
            m_nUpdateIntervall = nUpdateIntervall;
            m_nRowCount = m_nParamIntCount + m_nParamBoolCount + m_nParamStringCount;
            for (int nIndex = 0; nIndex < m_nParamIntCount; nIndex++)
            {
                try
                {
                    int nValue = 0;
                    int nMax = 0;
                    int nMin = 0;
                    string sName = "";
                    // A slider is set up only when this call reports success; a false return skips
                    // that index without failing the method.
                    if (ParamInfo.GetIntValue(nIndex, ref sName, ref nMin, ref nMax, ref nValue))
                    {
                        sName = Photooptimizer.classes.Globals.TranslateLiveActionParam(sName);
                        // Only the lower bound is enforced here: with min 0 and value -5 the
                        // slider starts at 0.
                        nValue = nValue < nMin ? nMin : nValue;
                        // Every slider is wired to the same handler, which restarts the shared
                        // debounce timer.
                        switch (nIndex)
                        {
                            case 1:
                                Value2Slider.setControlValues(sName, nValue, nMin, nMax);
                                Value2Slider.SliderValueChanged += new Photooptimizer.Controls.ValueSliderControl.ValueSliderChanged(Slider_ValueChanged);
                                break;
                            case 2:
                                Value3Slider.setControlValues(sName, nValue, nMin, nMax);
                                Value3Slider.SliderValueChanged += new Photooptimizer.Controls.ValueSliderControl.ValueSliderChanged(Slider_ValueChanged);
                                break;
                            case 3:
                                Value4Slider.setControlValues(sName, nValue, nMin, nMax);
                                Value4Slider.SliderValueChanged += new Photooptimizer.Controls.ValueSliderControl.ValueSliderChanged(Slider_ValueChanged);
                                break;
                            case 4:
                                Value5Slider.setControlValues(sName, nValue, nMin, nMax);
                                Value5Slider.SliderValueChanged += new Photooptimizer.Controls.ValueSliderControl.ValueSliderChanged(Slider_ValueChanged);
                                break;
                            case 5:
                                Value6Slider.setControlValues(sName, nValue, nMin, nMax);
                                Value6Slider.SliderValueChanged += new Photooptimizer.Controls.ValueSliderControl.ValueSliderChanged(Slider_ValueChanged);
                                break;
                            case 6:
                                Value7Slider.setControlValues(sName, nValue, nMin, nMax);
                                Value7Slider.SliderValueChanged += new Photooptimizer.Controls.ValueSliderControl.ValueSliderChanged(Slider_ValueChanged);
                                break;
                            default:
                                Value1Slider.setControlValues(sName, nValue, nMin, nMax);
                                Value1Slider.SliderValueChanged += new Photooptimizer.Controls.ValueSliderControl.ValueSliderChanged(Slider_ValueChanged);
                                break;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    log.Exception(ex);
                    return false;
                }
            }
            if (m_nParamBoolCount > 0)
            {
                try
                {
                    bool bValue = false;
                    string sName = "";
                    // Only the first bool parameter is read; its value is kept as the default and
                    // shown in the check box.
                    if (ParamInfo.GetBoolValue(0, ref sName, ref bValue))
                    {
                        m_DefaultBoolValue = bValue;
                        ValueCheckBox.Visibility = System.Windows.Visibility.Visible;
                        ValueCheckBox.Content = Photooptimizer.classes.Globals.TranslateLiveActionParam(sName);
                        ValueCheckBox.IsChecked = bValue;
                    }
                }
                catch (System.Exception ex)
                {
                    log.Exception(ex);
                    return false;
                }
            }
            if (m_nParamStringCount > 0)
            {
                try
                {
                    // Only the first string parameter is used; its default fills the text box and
                    // is kept in m_DefaultStringValue.
                    string sName = ParamInfo.GetStringValueName(0);
                    sName = Photooptimizer.classes.Globals.TranslateLiveActionParam(sName);
                    m_DefaultStringValue = ParamInfo.GetStringValueDefault(0);
                    ValueLabel.Visibility = System.Windows.Visibility.Visible;
                    ValueTextBox.Visibility = System.Windows.Visibility.Visible;
                    ValueLabel.Content = sName;
                    ValueTextBox.Text = m_DefaultStringValue;
                }
                catch (System.Exception ex)
                {
                    log.Exception(ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the help id from the command and creates the update timer without starting it, so
        /// the first slider change starts it through Slider_ValueChanged. Returns m_bResult, which
        /// was just reset to false.
        /// </summary>
        public bool HandleShow(Photooptimizer.classes.MainCommands command)
        {
            m_bResult = false;
            m_sHelpId = Photooptimizer.classes.Globals.MainCommandToHelpId(command);
            string sDescription = "";
            if (string.IsNullOrWhiteSpace(sDescription))
            {
                TextBlockDescription.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                TextBlockDescription.Text = sDescription;
            }
            // For the sketch command the check box is hidden even when a bool parameter exists,
            // but HandleSendData still sends its IsChecked value.
            if (command == Photooptimizer.classes.MainCommands.sketch)
            {
                ValueCheckBox.Visibility = System.Windows.Visibility.Collapsed;
            }
            this.UpdateLayout();
            m_Timer = new System.Windows.Threading.DispatcherTimer();
            // The interval is in milliseconds; with the default of 100, a slider must rest for 0.1
            // s before values are sent.
            m_Timer.Interval = new System.TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
            m_Timer.Tick += new System.EventHandler(dispatcherTimer_Tick);
            return m_bResult;
        }

        /// <summary>
        /// Clamps the slider value into its own range before the int cast: with range 0 to 100, a
        /// value of 120 gives 100 and a value of -3 gives 0.
        /// </summary>
        private static int GetSliderValue(Photooptimizer.Controls.ValueSliderControl slider)
        {
            return (int)System.Math.Max(slider.Minimum, System.Math.Min(slider.Maximum, slider.Value));
        }

        /// <summary>
        /// Picks the main window call from the parameter counts. A bool parameter takes priority
        /// over a string parameter, and with neither present all seven sliders are sent.
        /// </summary>
        private void HandleSendData()
        {
            if (m_nParamBoolCount > 0)
            {
                // With two ints and one bool the two-int call is used; any other int count with a
                // bool goes to the three-int call, so one int and one bool still reads three
                // sliders.
                if (m_nParamIntCount == 2)
                {
                    MainWindow.Instance.UpdateLiveAction_2i_1b(m_nParamIntCount, GetSliderValue(Value1Slider), GetSliderValue(Value2Slider), ValueCheckBox.IsChecked.GetValueOrDefault());
                    return;
                }
                MainWindow.Instance.UpdateLiveAction_3i_1b(m_nParamIntCount, GetSliderValue(Value1Slider), GetSliderValue(Value2Slider), GetSliderValue(Value3Slider), ValueCheckBox.IsChecked.GetValueOrDefault());
                return;
            }
            if (m_nParamStringCount > 0)
            {
                MainWindow.Instance.UpdateLiveAction_1i_1s(GetSliderValue(Value1Slider), ValueTextBox.Text);
                return;
            }
            // Seven slider values plus a trailing 0 fill the eight int slots. Sliders beyond
            // m_nParamIntCount are still read, and the count is passed along with them.
            MainWindow.Instance.UpdateLiveAction_8i(m_nParamIntCount, GetSliderValue(Value1Slider), GetSliderValue(Value2Slider), GetSliderValue(Value3Slider), GetSliderValue(Value4Slider), GetSliderValue(Value5Slider), GetSliderValue(Value6Slider), GetSliderValue(Value7Slider), 0);
        }

        /// <summary>
        /// Stopping first makes each timer run send once; the next slider change starts it again.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, System.EventArgs e)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
            }
            HandleSendData();
        }

        /// <summary>
        /// Text edits bypass the debounce: a pending timed send is cancelled and the values go out
        /// at once.
        /// </summary>
        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
            }
            HandleSendData();
        }

        /// <summary>
        /// Check box changes also send immediately and cancel any pending timed send.
        /// </summary>
        private void CheckBox_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
            }
            HandleSendData();
        }

        /// <summary>
        /// Stop followed by Start resets the countdown, so rapid slider moves keep postponing the
        /// send until they pause for the interval. Nothing happens before HandleShow or after
        /// cancel or apply, while m_Timer is null.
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
        /// Nulling the timer stops later slider changes from scheduling sends. The first argument
        /// passed on is always true here, and the caller chooses whether images are updated.
        /// </summary>
        public void cancelAction(bool bDefault, bool bUpdateImages)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }
            MainWindow.Instance.onResizableLiveActionEndAction(true, bUpdateImages);
        }

        /// <summary>
        /// Apply ends the live action with false and always requests an image update.
        /// </summary>
        private void OnApplyButtonClick(object sender, System.EventArgs e)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }
            MainWindow.Instance.onResizableLiveActionEndAction(false, true);
        }

        public int initPanel() { return 0; }
        public bool InitParams(Photooptimizer.classes.MainCommands command, Photooptimizer.Interop.classes.PO_CommandParamInfoObject ParamInfo, int nUserValue) { return true; }
        public void endInit() { }
        /// <summary>
        /// Created by HandleShow and nulled by cancel and apply; while it is null, debounced sends
        /// are off.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_Timer;
        private bool m_bResult;
        /// <summary>
        /// Timer interval in milliseconds, taken from the parameter info only when it is positive.
        /// </summary>
        private int m_nUpdateIntervall;
        private bool m_DefaultBoolValue;
        private string m_DefaultStringValue;
        private int m_nRowCount;
        /// <summary>
        /// Parameter counts read in InitParams; HandleSendData chooses its main window call from
        /// them.
        /// </summary>
        private int m_nParamIntCount;
        private int m_nParamBoolCount;
        private int m_nParamStringCount;
        private string m_sHelpId;
        private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        private int[] m_aDefaultIntValues = new int[6];
    }
}

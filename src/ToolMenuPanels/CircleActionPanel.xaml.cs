/*
 * Drives the options panel for circle-based live tools (spot removal, tooth bleaching, area
 * cloning), where a single slider sets the circle radius. InitParams must run first, since it
 * builds the controls, reads the slider range and sets the update interval. HandleShow then takes
 * the live handler, restores the saved radius for spot removal and cloning, and sends the clamped
 * radius to the handler. Slider changes restart a timer, so the handler gets a new radius only
 * after the slider has rested for the interval. Apply and cancel drop the handler and end the
 * action in the main window; apply also saves the radius for spot removal and cloning.
 */
using Common.Logging.Interfaces;
using Photooptimizer.classes;
using Photooptimizer.Interop.classes;
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Photooptimizer.ToolMenuPanels
{
    /// <summary>
    /// Interaktionslogik für CircleActionPanel.xaml
    /// </summary>
    public partial class CircleActionPanel : UserControl, IMenuItemMainSubPanel
    {
        private ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private ILiveCircleToolActionHandler m_LiveCircleToolActionHandler;
        private MainCommands m_MainCommand;
        /// <summary>
        /// Debounce timer, created in HandleShow but not started there; slider changes start it and
        /// its first tick stops it, so each burst of changes gives one radius update.
        /// </summary>
        private DispatcherTimer m_Timer;
        /// <summary>
        /// Timer interval in milliseconds; it is 250 until InitParams replaces it with the value
        /// from the parameter info.
        /// </summary>
        private int m_nUpdateIntervall = 250;


        public CircleActionPanel()
        {
        }

        public int initPanel()
        {
            return MainWindow.S_OK;
        }
        
        public void endInit()
        {
        }

        public bool InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo, int nUserValue)
        {
            // Controls are built here rather than in the constructor, so no named control exists
            // until InitParams has been called.
            InitializeComponent();

            // The undo button stays hidden for every command except spot removal, which shows it
            // again below.
            undoButton.Visibility = System.Windows.Visibility.Collapsed;
            m_MainCommand = command;
            m_nUpdateIntervall = ParamInfo.GetUpdateIntervall();
            DescriptionTextBlock.Text = Photooptimizer.classes.Globals.GetCommandDescription(command);

            // The panel expects exactly one integer parameter, the radius; any other count fails
            // after the description text is already set.
            if (ParamInfo.GetIntValueCount() != 1)
            {
                return false;
            }

            if (m_MainCommand == MainCommands.removespot)
            {
                undoButton.Visibility = System.Windows.Visibility.Visible;
            }

            try
            {
                int nDefaultValue = 0;
                int nMaxValue = 0;
                int nMinValue = 0;
                string btnText = "";
                // When GetIntValue returns false, the slider keeps its XAML settings and no change
                // handler is attached, yet InitParams still returns true.
                if (ParamInfo.GetIntValue(0, ref btnText, ref nMinValue, ref nMaxValue, ref nDefaultValue) == true)
                {
                    btnText = Photooptimizer.classes.Globals.TranslateLiveActionParam(btnText);
                    ValueSlider.setControlValues(btnText, nDefaultValue, nMinValue, nMaxValue);
                    ValueSlider.SliderValueChanged += new Photooptimizer.Controls.ValueSliderControl.ValueSliderChanged(Slider_ValueChanged);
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

        public void UpdateControls()
        {
            if (m_LiveCircleToolActionHandler == null)
            {
                undoButton.IsEnabled = false;
                return;
            }
            undoButton.IsEnabled = m_LiveCircleToolActionHandler.GetUndoCount() > 0;
        }

        public int HandleShow(ILiveCircleToolActionHandler liveCircleToolActionHandler)
        {
            m_LiveCircleToolActionHandler = liveCircleToolActionHandler;


            // Clamps the slider value into [Minimum, Maximum]; for example, Minimum 5, Maximum 100
            // and Value 120 give 100.
            double nRadius = Math.Max(ValueSlider.Minimum, Math.Min(ValueSlider.Maximum, ValueSlider.Value));


            switch (m_MainCommand)
            {
                case MainCommands.removespot:
                    // The stored radius replaces the current one; the clamped slider value is the
                    // fallback passed to LoadInt.
                    nRadius = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_REMOVESPOT_RADIUS, (int)nRadius);
                    ValueSlider.Value = nRadius;
                    break;

                case MainCommands.clonearea:
                    nRadius = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_CLONEAREA_RADIUS, (int)nRadius);
                    ValueSlider.Value = nRadius;
                    break;
                default:
                    break;
            }

             // Clamped again because the loaded value may lie outside the slider range.
             nRadius = Math.Max(ValueSlider.Minimum, Math.Min(ValueSlider.Maximum, ValueSlider.Value));
            m_LiveCircleToolActionHandler.UpdateRadius(nRadius);

            // This must follow the assignment above, because the undo state is read from that
            // handler.
            UpdateControls();

            m_Timer = new DispatcherTimer();
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
            m_Timer.Tick += dispatcherTimer_Tick;
            return MainWindow.S_OK;
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
            }
            double nRadius = Math.Max(ValueSlider.Minimum, Math.Min(ValueSlider.Maximum, ValueSlider.Value));
            m_LiveCircleToolActionHandler.UpdateRadius(nRadius);
        }

        private void Slider_ValueChanged()
        {
            // Stop followed by Start resets the countdown, so rapid changes keep pushing the
            // update back. Before HandleShow, or after apply or cancel, m_Timer is null and
            // changes send nothing.
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        private void OnApplyButtonClick(object sender, EventArgs e)
        {
            int nRadius = 0;

            // The timer is discarded so that a pending tick cannot send a radius after the action
            // has ended.
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }

            m_LiveCircleToolActionHandler = null;
            // The false first argument marks apply; cancel passes true. Only spot removal and
            // cloning save the clamped radius, after their end call.
            switch (m_MainCommand)
            {
                case MainCommands.removespot:

                    MainWindow.Instance.onEndRemoveSpotAction(false, true);
                    nRadius = (int)Math.Max(ValueSlider.Minimum, Math.Min(ValueSlider.Maximum, ValueSlider.Value));
                    MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_REMOVESPOT_RADIUS, nRadius);
                    break;

                case MainCommands.bleaching_tooth:
                    MainWindow.Instance.onEndBleachingAction(false, true);
                    break;

                case MainCommands.clonearea:
                    MainWindow.Instance.onEndCloneAreaAction(false, true);
                    nRadius = (int)Math.Max(ValueSlider.Minimum, Math.Min(ValueSlider.Maximum, ValueSlider.Value));
                    MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_CLONEAREA_RADIUS, nRadius);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Same teardown as apply, but it ends the action with true and the caller's image-update
        /// flag, and it saves no radius.
        /// </summary>
        public void cancelAction(bool bDefault, bool bUpdateImages)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }

            m_LiveCircleToolActionHandler = null;
            switch (m_MainCommand)
            {
                case MainCommands.removespot:
                    MainWindow.Instance.onEndRemoveSpotAction(true, bUpdateImages);
                    break;

                case MainCommands.bleaching_tooth:
                    MainWindow.Instance.onEndBleachingAction(true, bUpdateImages);
                    break;


                case MainCommands.clonearea:
                    MainWindow.Instance.onEndCloneAreaAction(true, bUpdateImages);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The button is visible only for spot removal, and UpdateControls enables it only while
        /// the handler reports undo steps.
        /// </summary>
        private void OnUndoButton(object sender, EventArgs e)
        {
            m_LiveCircleToolActionHandler.Undo();
        }
    }
}

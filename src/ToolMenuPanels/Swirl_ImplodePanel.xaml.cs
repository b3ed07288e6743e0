/*
 * Sets up one parameter slider from command parameters and sends its value to a live action
 * handler once the user pauses. InitParams builds the control and reads the update interval.
 * HandleShow then starts a DispatcherTimer that the slider's change event restarts, and each tick
 * stops it and sends once. Cancel or apply stops the timer and clears the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Photooptimizer.Interop.classes;
using Photooptimizer.classes;

namespace Photooptimizer.ToolMenuPanels
{   
    public partial class Swirl_ImplodePanel : UserControl, IMenuItemMainSubPanel
    {
		private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
		private ILiveResizingActionHandler m_LiveResizingActionHandler;
		private DispatcherTimer m_Timer;
        private int m_nUpdateIntervall;
        private int m_nDefaultValue;
        private string m_sHelpId;

		public Swirl_ImplodePanel()
        {
        }
		public bool InitParams(PO_CommandParamInfoObject ParamInfo)
        {
            this.InitializeComponent();
			m_sHelpId = "";
			m_nDefaultValue = 0;
			// Default
			m_nUpdateIntervall = 100;
            UpdateLayout();

			m_nUpdateIntervall = ParamInfo.GetUpdateIntervall();
			// Only exactly one integer parameter and a positive update interval are accepted;
			// anything else fails initialization.
			if (m_nUpdateIntervall <= 0 || ParamInfo.GetIntValueCount() != 1)
				return false;
			try 
			{
				int value = 0;
                int maxValue = 0;
                int minValue = 0;
				string sLabel = "";
				if (ParamInfo.GetIntValue(0, ref sLabel, ref minValue, ref maxValue, ref value))
                {
					// Local translations
					sLabel = Globals.TranslateLiveActionParam(sLabel);

					m_nDefaultValue = value;
					Value1Slider.setControlValues(sLabel, value, minValue, maxValue);
					// The slider's change event feeds the debounce in Slider_ValueChanged rather
					// than sending directly.
					Value1Slider.SliderValueChanged += new Photooptimizer.Controls.ValueSliderControl.ValueSliderChanged(Slider_ValueChanged);
                }
            }
			catch (Exception e)
			{
				log.Exception(e);
				return false;
			}
            return true;
		}
		public bool HandleShow(MainCommands command, ILiveResizingActionHandler liveResizingActionHandler)
        {
            m_LiveResizingActionHandler = liveResizingActionHandler;
			m_sHelpId = Globals.MainCommandToHelpId(command);

			// The description is emptied, so the check below always collapses it.
			TextBlockDescription.Text = "";
			if (String.IsNullOrWhiteSpace(TextBlockDescription.Text))
				TextBlockDescription.Visibility = Visibility.Collapsed;

			UpdateLayout();

			m_Timer = new DispatcherTimer();
			m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
			m_Timer.Tick += dispatcherTimer_Tick;
			// The first tick sends the initial slider value once the interval has passed.
			m_Timer.Start();
            return true;
        }
		public void UpdateHandler(ILiveResizingActionHandler liveResizingActionHandler)
		{
			// A new handler is accepted only while the timer exists, that is, between HandleShow
			// and cancel or apply. The restart means the new handler receives the current value
			// after one interval.
			if (m_Timer != null)
			{
				m_Timer.Stop();
				m_LiveResizingActionHandler = liveResizingActionHandler;
				m_Timer.Start();
			}
		}
		private void HandleSendData()
        {
			if (m_LiveResizingActionHandler != null)
				m_LiveResizingActionHandler.HandleSendData(1, (int)Math.Max(Value1Slider.Minimum, Math.Min(Value1Slider.Maximum, Value1Slider.Value)), 0, 0, 0, 0, 0);
		}
		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			if (m_Timer != null)
				m_Timer.Stop();
			HandleSendData();
		}
		private void Slider_ValueChanged()
		{
			if (m_Timer != null)
			{
				// Restarting resets the countdown, so rapid drags coalesce into one send an
				// interval after the last change.
				m_Timer.Stop();
				m_Timer.Start();
			}
		}
		public void cancelAction(bool bDefault, bool bUpdateImages)
        {
			// The main window is told about the cancel before the timer is stopped and the handler
			// cleared.
			MainWindow.Instance.onResizableLiveActionEndAction(true, bUpdateImages);
			if (m_Timer != null)
			{
				m_Timer.Stop();
				m_Timer = null;
			}
			m_LiveResizingActionHandler = null;
		}
		private void OnApplyButtonClick(object sender, EventArgs e)
		{
			if (m_Timer != null)
			{
				m_Timer.Stop();
				m_Timer = null;
			}
			m_LiveResizingActionHandler = null;
			MainWindow.Instance.onResizableLiveActionEndAction(false, true);
		}
		private void ButtonReset_Click(object sender, EventArgs e)
		{
			// Restores the value read from the parameters in InitParams.
			Value1Slider.Value = m_nDefaultValue;
        }

		#region IMenuItemMainSubPanel conformance
		public int initPanel()
        {
			return 0;
		}
		public bool InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo, int nUserValue)
        {
            // not implemented
            // just to be conform with the Interface IMenuItemMainSubPanel
            return true;
        }
		public void endInit() { }
		#endregion
	}
}

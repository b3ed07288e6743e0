using Photooptimizer.classes;
using Photooptimizer.Controls;
using Photooptimizer.Interop.classes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Ash_Lang2.Interop;

namespace Photooptimizer.ToolMenuPanels
{
	/// <summary>
	/// Control to show the light curves menu panel.
	/// </summary>
	public partial class LightCurvesPanel : UserControl, IMenuItemMainSubPanel
	{
		/// <summary>
		/// The update intervall in ms to keep CPU time down.
		/// </summary>
		private int m_nUpdateIntervall = 250;

		/// <summary>
		/// Debounce timer; null until HandleShow and again after cancel or apply, so slider changes
		/// then cause no preview.
		/// </summary>
		private DispatcherTimer m_Timer;

		public LightCurvesPanel()
		{
			this.InitializeComponent();

			// Each slider starts at 0 within the range -10 to 10.
			Value1Slider.setControlValues(Lang.@_("Photooptimizer.LightCurves.Shadows", "Shadows"), 0, -10, 10);
			Value2Slider.setControlValues(Lang.@_("Photooptimizer.LightCurves.Midtones", "Midtones"), 0, -10, 10);
			Value3Slider.setControlValues(Lang.@_("Photooptimizer.LightCurves.Highlights", "Highlights"), 0, -10, 10);
			Value1Slider.SliderValueChanged += Slider_ValueChanged;
			Value2Slider.SliderValueChanged += Slider_ValueChanged;
			Value3Slider.SliderValueChanged += Slider_ValueChanged;
			this.UpdateLayout();
		}

		public void endInit()
		{
		}

		public bool InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo, int nUserValue)
		{
			// Init value
			Value1Slider.Value = 0;
			Value2Slider.Value = 0;
			Value3Slider.Value = 0;
			return true;
		}

		/// <summary>
		/// Handles a change in values.
		/// </summary>
		private void HandleSendData()
		{
			// Update live image
			MainWindow.Instance.UpdateLiveAction_3f(Value1Slider.Value, Value2Slider.Value, Value3Slider.Value);
		}

		/// <summary>
		///  Handles Tick events from the UI.
		/// </summary>
		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			if (m_Timer != null)
			{
				// Stopped on its first tick so one preview follows a burst of changes.
				m_Timer.Stop();
			}
			HandleSendData();
		}

		/// <summary>
		///  Handles a show request for this control
		/// </summary>
		public bool HandleShow(MainCommands command)
		{
			// Init timer for processing live preview
			m_Timer = new DispatcherTimer();
			m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
			m_Timer.Tick += new EventHandler(dispatcherTimer_Tick);

			return true;
		}

		public int initPanel()
		{
			this.InitializeComponent();
			this.UpdateLayout();

			return 0;
		}

		/// <summary>
		///  Handles changes of control values
		/// </summary>
		private void Slider_ValueChanged()
		{
			// Restarting delays the preview until 250 ms pass with no further slider change.
			if (m_Timer != null)
			{
				// Update live image
				m_Timer.Stop();
				m_Timer.Start();
			}
		}

		public void cancelAction(bool bDefault, bool bUpdateImages)
		{
			// Disable always update
			if (m_Timer != null)
			{
				m_Timer.Stop();
				// Dropping the timer keeps any later slider event from sending another preview.
				m_Timer = null;
			}

			// Execute action
			MainWindow.Instance.onResizableLiveActionEndAction(true, bUpdateImages);
		}

		/// <summary>
		/// Handle click to send data.
		/// </summary>
		private void OnApplyButtonClick(object sender, EventArgs e)
		{
			// Disable always update
			if (m_Timer != null)
			{
				m_Timer.Stop();
				m_Timer = null;
			}

			// Execute action
            MainWindow.Instance.onResizableLiveActionEndAction(false, true);
        }
	}
}

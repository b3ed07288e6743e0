/*
 * Sets up two integer sliders and a color picker from command parameters, then sends their values
 * to a live action handler while the user edits. InitParams must run first: it builds the controls
 * and reads the update interval that HandleShow uses for a DispatcherTimer. The timer works as a
 * one-shot debounce: slider and color changes restart it, and each tick stops it and sends the
 * current values once. Apply or cancel stops the timer and drops the handler, after which nothing
 * more is sent. Only apply saves the color.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Photooptimizer.Interop.classes;
using Photooptimizer.classes;
using System.Windows.Threading;

namespace Photooptimizer.ToolMenuPanels
{   
    public partial class Shear_WavePanel : UserControl, IMenuItemMainSubPanel
    {
        private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        private ILiveResizingActionHandler m_LiveResizingActionHandler;
        /// <summary>
        /// One-shot debounce timer. HandleShow creates it, value changes restart it, its own tick
        /// stops it, and it is set to null when the action ends.
        /// </summary>
        private DispatcherTimer m_Timer;
        /// <summary>
        /// Debounce delay in milliseconds, taken from the parameter info. InitParams rejects zero
        /// or negative values.
        /// </summary>
        private int m_nUpdateIntervall;
        /// <summary>
        /// Initial values of the first and second slider, which the reset buttons restore.
        /// </summary>
        private int m_nDefaultXAngle;
        private int m_nDefaultYAngle;
        private string m_sHelpId;

		public Shear_WavePanel()
		{
		}
		public int initPanel()
        {
			return 0;
		}
		public bool InitParams(PO_CommandParamInfoObject ParamInfo)
        {
            this.InitializeComponent();
			m_sHelpId = "";
			m_nDefaultXAngle = 0;
			m_nDefaultYAngle = 0;
			// Default
			m_nUpdateIntervall = 100;
            UpdateLayout();

			// The parameter set must hold exactly five integer values, although only the first two
			// drive controls here. Any other count fails initialization.
			m_nUpdateIntervall = ParamInfo.GetUpdateIntervall();
			if (m_nUpdateIntervall <= 0 || ParamInfo.GetIntValueCount() != 5)
				return false;
			for (int i = 0; i < 2; i++)
            { 
				try
				{
					int value = 0;
					int maxValue = 0;
					int minValue = 0;
					string sLabel = "";
					// When GetIntValue reports false, that slider's controls are left untouched
					// and its default stays 0.
					if (ParamInfo.GetIntValue(i, ref sLabel, ref minValue, ref maxValue, ref value))
					{
						// Local translations
						sLabel = Globals.TranslateLiveActionParam(sLabel);

						if (i == 0)
							m_nDefaultXAngle = value;
						else
							m_nDefaultYAngle = value;

						Slider slider;
						Label label;
						TextBox box;
						Button button;
						// Index 0 maps to the Value1 controls and the first default; index 1 maps
						// to the Value2 controls and the second default.
						if (i == 1) {
							slider = Value2Slider;
							label = Value2Label;
							box = Value2TextBox;
							button = Value2Reset;
						}
						else {
							slider = Value1Slider;
							label = Value1Label;
							box = Value1TextBox;
							button = Value1Reset;
						}
						slider.Visibility = Visibility.Visible;
						box.Visibility = Visibility.Visible;
						label.Visibility = Visibility.Visible;
						button.Visibility = Visibility.Visible;
						label.Content = sLabel;
						slider.Minimum = minValue;
						slider.Maximum = maxValue;
						slider.SmallChange = 1;
						slider.LargeChange = 1;
						slider.TickFrequency = 1;
						// Snapping to ticks of 1 keeps slider values whole numbers between the
						// parameter's minimum and maximum.
						slider.IsSnapToTickEnabled = true;
						slider.Value = value;
					}
				}
				catch (Exception e)
				{
					log.Exception(e);
					return false;
				}
            }
            return true;
		}
		public bool HandleShow(MainCommands command, ILiveResizingActionHandler liveResizingActionHandler)
        {
			m_LiveResizingActionHandler = liveResizingActionHandler;
			m_sHelpId = Globals.MainCommandToHelpId(command);
			// The stored color is one int packed as ARGB, with alpha in the top byte. For example,
			// 0x80FF0000 unpacks to A=128, R=255, G=0, B=0. A missing value gives 0, which is
			// fully transparent black.
			int nStoredColor = MainWindow.Instance.LoadInt(Globals.REG_SHEAR_BGCOLOR, 0);
			Color StoredColor = new Color();
			StoredColor.A = (byte)((nStoredColor >> 24) & 0xFF);
			StoredColor.R = (byte)((nStoredColor >> 16) & 0xFF); 
			StoredColor.G = (byte)((nStoredColor >> 8) & 0xFF);
			StoredColor.B = (byte)(nStoredColor & 0xFF);
            colorPicker.SelectedColor = StoredColor;

			m_Timer = new DispatcherTimer();
			m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
			m_Timer.Tick += dispatcherTimer_Tick;
			// Starting the timer here means the first tick sends the initial values once the
			// update interval has passed.
			m_Timer.Start();
            return true;
		}
		public void UpdateHandler(ILiveResizingActionHandler liveResizingActionHandler)
		{
			m_LiveResizingActionHandler = liveResizingActionHandler;
		}

		private void StoreValues()
		{
			Color color = (Color)colorPicker.SelectedColor;
			// Packs the color back into the layout HandleShow reads. A=128, R=255 gives
			// 0x80FF0000, which is negative as an int, and the shift-and-mask unpacking still
			// recovers each byte.
			MainWindow.Instance.StoreInt(Globals.REG_SHEAR_BGCOLOR, (((((color.A<<8) + color.R)<<8) + color.G)<<8) + color.B); 
		}
		private void HandleSendData()
        {
			Color color = (Color)colorPicker.SelectedColor;
			if (m_LiveResizingActionHandler != null)
				m_LiveResizingActionHandler.HandleSendData(5, (int)Math.Max(Value1Slider.Minimum, Math.Min(Value1Slider.Maximum, Value1Slider.Value)), (int)Math.Max(Value2Slider.Minimum, Math.Min(Value2Slider.Maximum, Value2Slider.Value)), color.R, color.G, color.B, 0);
		}
		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			// Stopping the timer makes it one-shot: it fires again only after the next restart.
			if (m_Timer != null)
				m_Timer.Stop();
			HandleSendData();
		}

		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Text and checkbox changes send at once and cancel any pending debounced send.
			if (m_Timer != null)
				m_Timer.Stop();
			HandleSendData();
		}

		private void CheckBox_Changed(object sender, RoutedEventArgs e)
		{
			if (m_Timer != null)
				m_Timer.Stop();
			HandleSendData();
		}

		private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (m_Timer != null)
			{
				// Stop followed by Start resets the countdown, so a burst of changes sends only
				// once. With a 100 ms interval and moves every 30 ms, data goes out 100 ms after
				// the last move.
				m_Timer.Stop();
				m_Timer.Start();
			}
		}
		public void cancelAction(bool bDefault, bool bUpdateImages)
        {
			if (m_Timer != null)
			{
				m_Timer.Stop();
				m_Timer = null;
			}
			// Clearing the handler makes any later HandleSendData do nothing. Cancel passes true
			// as the first argument, where apply passes false.
			m_LiveResizingActionHandler = null;
			MainWindow.Instance.onResizableLiveActionEndAction(true, bUpdateImages);
		}
		private void OnApplyButtonClick(object sender, EventArgs e)
		{
			if (m_Timer != null)
			{
				m_Timer.Stop();
				m_Timer = null;
			}
			m_LiveResizingActionHandler = null;
			// Only the color is saved; slider positions are not stored.
			StoreValues();
			MainWindow.Instance.onResizableLiveActionEndAction(false, true);
		}
		private void ButtonReset_Click(object sender, EventArgs e)
		{
            // The button's Tag must hold 1 or 2 as text. Other numbers do nothing, and a
            // non-numeric Tag makes Int32.Parse throw.
            switch (Int32.Parse((sender as Button).Tag.ToString()))
            {
                case 1:
					Value1Slider.Value = m_nDefaultXAngle;
					break;
                case 2:
					Value2Slider.Value = m_nDefaultYAngle;
					break; 
            }
        }
		private void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
		{
			if (m_Timer != null)
			{
				m_Timer.Stop();
				m_Timer.Start();
			}
		}

		#region IMenuItemMainSubPanel conformance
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

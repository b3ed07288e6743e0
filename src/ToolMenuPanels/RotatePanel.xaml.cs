/*
 * Drives the free-rotation editor through an ILiveRotationActionHandler. Slider moves, mode-switch
 * clicks and colour changes are passed to the handler as they happen. Angles set on the picture
 * come back through HandleUpdateRotationAngle and are not echoed to the handler. setActionHandler
 * must be called first: it fills the texts, restores the stored mode and colour and sends both to
 * the handler. Apply stores mode and colour, then ends the action. Apply and cancel both drop the
 * handler, so later control events go nowhere.
 */
using Ash_Lang2.Interop;
using Photooptimizer.classes;
using Photooptimizer.Controls;
using Photooptimizer.Interop.classes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Photooptimizer.ToolMenuPanels
{
    /// <summary>
    /// Free rotation: angle, fill mode (0 to 4, see CRotateEditor) and fill colour for the rotate
    /// editor.
    /// </summary>
    public partial class RotatePanel : UserControl, IMenuItemMainSubPanel
    {
        /// <summary>
        /// Null before setActionHandler and after apply or cancel; the three event handlers that
        /// use it check for null.
        /// </summary>
        private ILiveRotationActionHandler m_LiveRotationActionHandler;
        /// <summary>
        /// The selected fill mode, compared with each switch's Tag.
        /// </summary>
        private int m_nMode;
        /// <summary>
        /// Set while the code itself moves the slider or the colour picker, so those change events
        /// are not forwarded.
        /// </summary>
        private bool m_bBlocked;

        public RotatePanel()
        {
            InitializeComponent();
            // SliderValueChanged carries no arguments; the handler reads AngleSlider.Value itself.
            AngleSlider.SliderValueChanged += AngleSlider_ValueChanged;
            // The icon is set through the dependency property; the ImageSource setter only keeps it.
            foreach (RotationSwitch rotationSwitch in new RotationSwitch[] { rotationSwitchMode0, rotationSwitchMode1, rotationSwitchMode2, rotationSwitchMode3, rotationSwitchMode4 })
                rotationSwitch.SetValue(RotationSwitch.SourceProperty, new BitmapImage(new Uri("/Resources/rotate_mode_" + rotationSwitch.Tag + ".png", UriKind.Relative)));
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

        public int setActionHandler(ILiveRotationActionHandler liveRotationActionHandler)
        {
            // Blocks change events while the slider and picker are set up, so the new handler does
            // not receive them one by one.
            m_bBlocked = true;
            m_LiveRotationActionHandler = liveRotationActionHandler;
            TextBlock.Text = Lang._("Photooptimizer.RotatePanel.Explanation", "Drag the point on the picture or move the slider to set the angle.");
            rotationSwitchMode0.ToolTip = Lang._("Photooptimizer.RotatePanel.Mode0", "Shrink to fit, fill the corners with the colour");
            rotationSwitchMode1.ToolTip = Lang._("Photooptimizer.RotatePanel.Mode1", "Shrink to fit, fill the corners from the picture");
            rotationSwitchMode2.ToolTip = Lang._("Photooptimizer.RotatePanel.Mode2", "Keep the size, fill the corners with the colour");
            rotationSwitchMode3.ToolTip = Lang._("Photooptimizer.RotatePanel.Mode3", "Keep the size, fill the corners from the picture");
            rotationSwitchMode4.ToolTip = Lang._("Photooptimizer.RotatePanel.Mode4", "Enlarge so that no corner shows");
            // Label, start value 0 and a range of -180 to 180 degrees.
            AngleSlider.setControlValues(Lang._("Photooptimizer.Param.Angle", "Angle"), 0, -180, 180);

            // The default mode 2 is the one whose tooltip reads keep the size and fill the corners
            // with the colour.
            m_nMode = MainWindow.Instance.LoadInt(Globals.REG_ROTATE_MODE, 2);
            SelectSwitch();

            // Packed ARGB as in System.Drawing.Color.ToArgb; -1 is opaque white, the editor's default.
            int nColor = MainWindow.Instance.LoadInt(Globals.REG_ROTATE_BGCOLOR, -1);
            // Unpacks the stored int byte by byte into alpha, red, green and blue. Example:
            // -16776961 (0xFF0000FF) gives A 255, R 0, G 0, B 255.
            colorPicker.SelectedColor = Color.FromArgb((byte)((nColor >> 24) & 0xFF), (byte)((nColor >> 16) & 0xFF), (byte)((nColor >> 8) & 0xFF), (byte)(nColor & 0xFF));
            m_bBlocked = false;

            // Sent after unblocking, so the handler still gets the restored mode and colour even
            // though the picker's change event was suppressed.
            m_LiveRotationActionHandler.UpdateFreeRotation_ModeAction(m_nMode);
            // Built from the stored int directly, which gives the same ARGB that GetColor would
            // return from the picker.
            m_LiveRotationActionHandler.UpdateFreeRotation_ColorAction(System.Drawing.Color.FromArgb(nColor));
            return MainWindow.S_OK;
        }

        /// <summary>
        /// Shows an angle set on the picture; it is not sent back to the editor.
        /// </summary>
        public void HandleUpdateRotationAngle(double fAngleDegrees)
        {
            m_bBlocked = true;
            // Setting Value raises SliderValueChanged; the flag keeps the angle from going back to
            // the editor.
            AngleSlider.Value = fAngleDegrees;
            m_bBlocked = false;
        }

        private void AngleSlider_ValueChanged()
        {
            if (!m_bBlocked && m_LiveRotationActionHandler != null)
                m_LiveRotationActionHandler.UpdateFreeRotation_RotateAction(AngleSlider.Value);
        }

        private void SelectSwitch()
        {
            foreach (RotationSwitch rotationSwitch in new RotationSwitch[] { rotationSwitchMode0, rotationSwitchMode1, rotationSwitchMode2, rotationSwitchMode3, rotationSwitchMode4 })
                rotationSwitch.Selected = int.Parse(rotationSwitch.Tag.ToString()) == m_nMode;
        }

        private void rotationSwitch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Tag is parsed from its text form, so it must hold an integer.
            m_nMode = int.Parse(((RotationSwitch)sender).Tag.ToString());
            SelectSwitch();
            if (m_LiveRotationActionHandler != null)
                m_LiveRotationActionHandler.UpdateFreeRotation_ModeAction(m_nMode);
        }

        private void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (!m_bBlocked && m_LiveRotationActionHandler != null)
                m_LiveRotationActionHandler.UpdateFreeRotation_ColorAction(GetColor());
        }

        private System.Drawing.Color GetColor()
        {
            // A cleared picker counts as white.
            Color color = colorPicker.SelectedColor ?? Colors.White;
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private void OnApplyButtonClick(object sender, EventArgs e)
        {
            MainWindow.Instance.StoreInt(Globals.REG_ROTATE_MODE, m_nMode);
            // Stored in the packed ARGB form that setActionHandler unpacks.
            MainWindow.Instance.StoreInt(Globals.REG_ROTATE_BGCOLOR, GetColor().ToArgb());
            // Cleared first, so no control event after this point is forwarded.
            m_LiveRotationActionHandler = null;
            MainWindow.Instance.onEndRotateAction(false, true);
        }

        public void cancelAction(bool bDefault, bool bUpdateImages)
        {
            // bDefault is ignored; unlike apply, the mode and colour are not stored.
            m_LiveRotationActionHandler = null;
            MainWindow.Instance.onEndRotateAction(true, bUpdateImages);
        }
    }
}

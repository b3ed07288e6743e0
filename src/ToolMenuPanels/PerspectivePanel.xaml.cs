/*
 * Holds the perspective options in static fields, shows them as radio buttons and a check box, and
 * reports each change through a static PropertyChanged event. That event's sender is null and its
 * property name is the field's name. Because the values are static, a choice carries over from one
 * panel instance to the next and can be read without a panel. Apply and cancel both hand the end
 * of the action to the main window and differ only in the cancel flag.
 */
using Ash_Lang2.Interop;
using Photooptimizer.classes;
using Photooptimizer.Interop.classes;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Photooptimizer.ToolMenuPanels
{
    /// <summary>
    /// Perspective options. They are static because CPerspectiveEditor reads them directly and
    /// listens to PropertyChanged.
    /// </summary>
    public partial class PerspectivePanel : UserControl, IMenuItemMainSubPanel
    {
        /// <summary>
        /// Cast from the radio buttons' Tag strings, so each Tag must be the enum position: "1"
        /// gives VERTICAL.
        /// </summary>
        public enum PERSPECTIVE_MODE { RECTANGLE, VERTICAL, HORIZONTAL }

        /// <summary>
        /// How the engine fills an extended border (passed to it as int).
        /// </summary>
        public enum BORDER_MODE { BLACK, WHITE, MIRROR }

        public static event PropertyChangedEventHandler PropertyChanged;
        public static PERSPECTIVE_MODE mode = PERSPECTIVE_MODE.RECTANGLE;
        public static bool extendBorder = false;
        public static BORDER_MODE borderMode = BORDER_MODE.BLACK;

        /// <summary>
        /// Components are not created here; initPanel must run before any named control is used.
        /// </summary>
        public PerspectivePanel()
        {
        }

        public int initPanel()
        {
            InitializeComponent();

            TextBlock.Text = Lang._("Photooptimizer.PerspectivePanel.Explanation", "Drag the four points onto edges that should be straight.");
            radioButtonRectangle.Content = Lang._("Photooptimizer.PerspectivePanel.Rectangle", "Rectangle");
            radioButtonVertical.Content = Lang._("Photooptimizer.PerspectivePanel.Vertical", "Vertical lines");
            radioButtonHorizontal.Content = Lang._("Photooptimizer.PerspectivePanel.Horizontal", "Horizontal lines");
            checkBoxExtendBorder.Content = Lang._("Photooptimizer.PerspectivePanel.ExtendBorder", "Extend border");
            radioButtonBlack.Content = Lang._("Photooptimizer.PerspectivePanel.BorderBlack", "Black border");
            radioButtonWhite.Content = Lang._("Photooptimizer.PerspectivePanel.BorderWhite", "White border");
            radioButtonMirror.Content = Lang._("Photooptimizer.PerspectivePanel.BorderMirror", "Mirrored border");

            // The controls are set from the static fields, so the panel reopens with the last
            // choice.
            radioButtonRectangle.IsChecked = mode == PERSPECTIVE_MODE.RECTANGLE;
            radioButtonVertical.IsChecked = mode == PERSPECTIVE_MODE.VERTICAL;
            radioButtonHorizontal.IsChecked = mode == PERSPECTIVE_MODE.HORIZONTAL;
            checkBoxExtendBorder.IsChecked = extendBorder;
            radioButtonBlack.IsChecked = borderMode == BORDER_MODE.BLACK;
            radioButtonWhite.IsChecked = borderMode == BORDER_MODE.WHITE;
            radioButtonMirror.IsChecked = borderMode == BORDER_MODE.MIRROR;
            this.UpdateLayout();

            return MainWindow.S_OK;
        }

        public bool InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo, int nUserValue)
        {
            return true;
        }

        public void endInit()
        {
        }

        private static void firePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(null, new PropertyChangedEventArgs(propertyName));
        }

        private void modeRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Tag "2" parses to 2, which is HORIZONTAL.
            mode = (PERSPECTIVE_MODE)int.Parse(((RadioButton)sender).Tag.ToString());
            firePropertyChanged("mode");
        }

        private void checkBoxExtendBorder_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; only true counts as on.
            extendBorder = checkBoxExtendBorder.IsChecked == true;
            firePropertyChanged("extendBorder");
        }

        private void borderRadioButton_Click(object sender, RoutedEventArgs e)
        {
            borderMode = (BORDER_MODE)int.Parse(((RadioButton)sender).Tag.ToString());
            firePropertyChanged("borderMode");
        }

        private void OnApplyButtonClick(object sender, EventArgs e)
        {
            // false marks the end as applied rather than cancelled, and the images are updated.
            MainWindow.Instance.onEndPerspectiveAction(false, true);
        }

        public void cancelAction(bool bDefault, bool bUpdateImages)
        {
            // Passes the caller's image-update choice on; the static options are kept either way.
            MainWindow.Instance.onEndPerspectiveAction(true, bUpdateImages);
        }
    }
}

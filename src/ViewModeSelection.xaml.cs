/*
 * Popup-style control that is placed next to a given point and hidden again when clicked or when
 * the pointer leaves it. Its buttons forward their MainCommand to the main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Photooptimizer.classes;


namespace Photooptimizer
{
    /// <summary>
    /// Interaktionslogik für ViewModeSelection.xaml
    /// </summary>
    public partial class ViewModeSelection : UserControl
    {
        public ViewModeSelection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The control is placed through its Margin. In the lower half its top edge is moved up by
        /// its own height so it opens above the point: Y 500 with height 200 gives a top of 300.
        /// </summary>
        public void HandleShowModal(Point point, bool bInLowerHalf)
        {
            this.Margin = new Thickness(point.X, point.Y - (bInLowerHalf ? this.ActualHeight : 0), 0, 0);
            this.Visibility = System.Windows.Visibility.Visible;
            this.Focusable = true;
            this.Focus();
        }

        private void viewmodeselectionwindow_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        private void btn_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainWindow.Instance.HandleMainCommands((sender as viewModeButton).MainCommand);
        }

        private void viewmodeselectionwindow_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}

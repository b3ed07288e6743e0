using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Photooptimizer.Controls
{
    /// <summary>
    /// The pop-up of the auto-optimise button's arrow, shown and hidden like ViewModeSelection.
    /// </summary>
    public partial class OptimizeSelection : UserControl
    {
        public OptimizeSelection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// In the lower half the pop-up is lifted by its own height so it opens upward from the point.
        /// </summary>
        public void HandleShowModal(Point point, bool bInLowerHalf)
        {
            this.Margin = new Thickness(point.X, point.Y - (bInLowerHalf ? this.ActualHeight : 0), 0, 0);
            this.Visibility = Visibility.Visible;
            this.Focusable = true;
            this.Focus();
        }

        /// <summary>
        /// Hides only after an item's button has run its command: hiding on mouse-down would take the button's
        /// mouse capture and the click with it.
        /// </summary>
        private void optimizeselectionwindow_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        private void optimizeselectionwindow_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }
    }
}

/*
 * Opens the optimize selection window as a modal from a drop-down click, anchored at this
 * control's left edge, halfway down, in main window coordinates, and tells it whether that point
 * lies in the window's lower half.
 */
using System.Windows;
using System.Windows.Controls;

namespace Photooptimizer.Controls
{
    /// <summary>
    /// Interaction logic for MenuItemAutoOptimizeButton.xaml
    /// </summary>
    public partial class menuItemAutoOptimizeButton : UserControl
    {
        public OptimizeSelection OptimizeSelectionWindow { get; set; }

        public menuItemAutoOptimizeButton()
        {
            InitializeComponent();
        }

        private void AutoOptimizeDropDownClick(object sender, System.EventArgs e)
        {
            Point p = MainWindow.Instance.PointFromScreen(this.PointToScreen(new Point(0, ActualHeight / 2)));
            bool bInLowerHalf = p.Y > MainWindow.Instance.Height / 2;
            OptimizeSelectionWindow.HandleShowModal(p, bInLowerHalf);
        }
    }
}

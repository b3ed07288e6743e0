/*
 * Shows the current view mode icon. A click on the control or on its image button opens the
 * assigned ViewModeSelection popup at the control's left edge.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Photooptimizer.classes;
using System.Windows.Media.Imaging;

namespace Photooptimizer
{
    /// <summary>
    /// Interaktionslogik für ViewModeSelector.xaml
    /// </summary>
    public partial class ViewModeSelector : UserControl
    {
        /// <summary>
        /// Must be assigned before the first click, because HandleMouseClick calls it without a
        /// check.
        /// </summary>
        public ViewModeSelection ViewModeSelectionWindow { set; get; }

        public ViewModeSelector()
        {
            InitializeComponent();
            this.MouseDown += UserControl_MouseDown;
        }

        public void SetViewMode(MainCommands viewMode)
        {
            initIcon(viewMode);
        }

        public void Init()
        {

        }

        private void initIcon(MainCommands command)
        {
            // Uses the same naming as the selection items' default pattern: the enum name plus
            // "_normal.png".
            string sIcon = "/Resources/" + command.ToString() + "_normal.png";
            icon.Source = new BitmapImage(new Uri(sIcon, UriKind.Relative));
        }

        private void HandleMouseClick()
        {
            // Takes the control's left edge at half its height and converts it from screen
            // coordinates to main window coordinates, so the popup's margin is relative to the
            // window.
            Point point = MainWindow.Instance.PointFromScreen(this.PointToScreen(new System.Windows.Point(0, this.ActualHeight / 2)));
            // Compared with the window's Height, so a point below the middle makes the popup open
            // upward.
            bool bInLowerHalf = (point.Y > MainWindow.Instance.Height / 2);
            ViewModeSelectionWindow.HandleShowModal(point, bInLowerHalf);
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            HandleMouseClick();
        }

        private void ImageButton_Click(object sender, EventArgs e)
        {
            HandleMouseClick();
        }
    }
}

/*
 * Clickable tile that shows an icon, a translated label and hover and click overlays for one
 * MainCommands value, and runs that command through the main window on mouse down. Setting
 * MainCommand rebuilds the icon and the label; the value 0 means no command and leaves the icon
 * empty. The mouse handlers start storyboards from the control's resources and switch the label
 * brush between two named resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Photooptimizer.classes;
using System.Windows.Media.Imaging;
using System;
using System.Windows.Media;
using System.Reflection;

namespace Photooptimizer
{
    /// <summary>
    /// Interaktionslogik für ViewModeSelectionItem.xaml
    /// </summary>
    public partial class ViewModeSelectionItem : UserControl
    {
        private MainCommands m_MainCommand;

        /// <summary>
        /// File name pattern for the icon, in which %command% is replaced by the command's enum
        /// name. It is read only when InitIcon runs, so a change takes effect on the next
        /// MainCommand assignment.
        /// </summary>
        public string ResourceFilenameFormat { set; get; }

        public ViewModeSelectionItem()
        {
            InitializeComponent();

            // Must be set before InitIcon below. With this default, a command named X loads
            // "/Resources/X_normal.png".
            ResourceFilenameFormat = "%command%_normal.png";

            this.MouseDown += userControl_MouseDown;
            this.MouseEnter += userControl_MouseEnter;
            this.MouseUp += userControl_MouseUp;
            this.MouseLeave += userControl_MouseLeave;

            // The command is still 0 here, so this call only clears the icon.
            InitIcon();
        }

        public MainCommands MainCommand
        {
            get { return m_MainCommand; }
            set
            {
                m_MainCommand = value;
                InitIcon();
            }
        }
        private void InitIcon()
        {
            if (m_MainCommand != 0)
            {
                string sAsmName = Assembly.GetExecutingAssembly().FullName;
                // The overlays load from the executing assembly by its full name through a pack
                // URI, unlike the icon, which uses a relative path.
                hoveroverlay.ImageSource = new BitmapImage(new Uri("pack://application:,,,/" + sAsmName + ";component/Resources/view_modes_hover.png"));
                clickoverlay.ImageSource = new BitmapImage(new Uri("pack://application:,,,/" + sAsmName + ";component/Resources/view_modes_click.png"));
                hoveroverlay.ScaleSizes = new Thickness(7);
                clickoverlay.ScaleSizes = new Thickness(7);

                string sIcon = "/Resources/" + ResourceFilenameFormat.Replace("%command%", m_MainCommand.ToString());
                icon.Source = new BitmapImage(new Uri(sIcon, UriKind.Relative));
                label.Content = Globals.GetMenuTranslationObject(m_MainCommand, label, ContentControl.ContentProperty);                
            }
            else
                icon.Source = null;
        }

        private void userControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)this.Resources["MouseDownStoryboard"]);
            // Marked handled so the mouse down does not bubble on to parent elements.
            e.Handled = true;
            MainWindow.Instance.HandleMainCommands(m_MainCommand);
        }
        private void userControl_MouseEnter(object sender, MouseEventArgs e)
        {
            this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)this.Resources["MouseEnterStoryboard"]);
            label.Foreground = this.FindResource("LabelColorSelected") as SolidColorBrush;
        }
        private void userControl_MouseLeave(object sender, MouseEventArgs e)
        {
            this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)this.Resources["MouseLeaveStoryboard"]);
            // The release storyboard also plays here, so a tile pressed and then left without
            // releasing returns to its normal look.
            this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)this.Resources["MouseUpStoryboard"]);
            label.Foreground = this.FindResource("LabelBasicColor") as SolidColorBrush;
        }
        private void userControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)this.Resources["MouseUpStoryboard"]);
            e.Handled = true;
        }
    }
}

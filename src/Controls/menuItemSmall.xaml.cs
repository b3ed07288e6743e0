/*
 * Shows a small image-only menu button for one MainCommands value. Assigning MainCommand loads a
 * normal and a hover image, named after the command, and sets a translated tooltip. When events
 * are enabled it also binds IsEnabled to the main window's binding for that command. A mouse press
 * sends the command to MainWindow.Instance.HandleMainCommands. Mouse enter and leave run
 * storyboards from the control's resources, and a disabled item is drawn at half opacity.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;

using Photooptimizer.classes;

namespace Photooptimizer.Controls
{
    /// <summary>
    /// Interaction logic for menuItemSmall.xaml
    /// </summary>
    public partial class menuItemSmall : UserControl
    {
        /// <summary>
        /// The command this item stands for; with MainCommands.none, InitIcon clears the main image
        /// and sets no tooltip or binding.
        /// </summary>
        private MainCommands m_MainCommand;
        /// <summary>
        /// Set only by the constructors. When false, no MouseDown handler is attached and InitIcon
        /// never binds IsEnabled.
        /// </summary>
        private bool m_bEnableEvents;
        
        public MainCommands MainCommand {
            get
            {
                return m_MainCommand;
            }
            set
            {
                m_MainCommand = value;
                // Every assignment reloads both images and the tooltip, so changing the command
                // later refreshes the whole item.
                InitIcon();
            }
        }

        public menuItemSmall()
        {
            m_bEnableEvents = true;
            InitializeComponent();
            // This runs before any command is assigned, so it uses the field's default value. The
            // real icon appears once MainCommand is set.
            InitIcon();
            MouseDown += new MouseButtonEventHandler(UserControl_MouseDown);
        }

        public menuItemSmall(bool bEnableEvents)
        {
            m_bEnableEvents = bEnableEvents;
            InitializeComponent();
            InitIcon();
            if (m_bEnableEvents)
            {
                MouseDown += new MouseButtonEventHandler(UserControl_MouseDown);
            }
        }


        private void InitIcon()
        {
            Image image = this.icon;
            if (m_MainCommand != MainCommands.none)
            {
                // The path comes from the enum name: a command named X loads /Resources/menu_X.png
                // here and /Resources/menu_X_hover.png below, both relative to the application.
                string imgstring = "/Resources/menu_" + m_MainCommand.ToString()+ ".png";
                BitmapImage bimg = new BitmapImage(new Uri(imgstring, UriKind.Relative));
                image.Source = bimg;

                imgstring = "/Resources/menu_" + m_MainCommand.ToString() + "_hover.png";
                bimg = new BitmapImage(new Uri(imgstring, UriKind.Relative));
                hovericon.Source = bimg;

                // In the designer this is skipped so that design mode never reaches
                // MainWindow.Instance.
                if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                {
                    if (m_bEnableEvents)
                    {
                        this.SetBinding(UserControl.IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(m_MainCommand));
                    }
                }
                
            }
            else
            {
                // Only the main image is cleared here; hovericon and the tooltip keep whatever
                // they already held.
                image.Source = null;

            }

            if (m_MainCommand != MainCommands.none)
            {
                this.ToolTip = Globals.GetMenuTranslationObject(this.m_MainCommand, this, UserControl.ToolTipProperty);
            }
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Instance.HandleMainCommands(this.MainCommand,false);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // A disabled item plays no hover animation. MouseLeave has no such check, so a hover
            // that began before the item was disabled still runs its leave animation.
            if (!this.IsEnabled)
                return;
            this.BeginStoryboard((Storyboard)this.Resources["MouseEnterStoryboard"]);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            this.BeginStoryboard((Storyboard)this.Resources["MouseLeaveStoryboard"]);
        }

      

        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The IsEnabled binding from InitIcon drives this, so the dimming follows the
            // command's availability.
            if (this.IsEnabled)
                this.Opacity = 1.0;
            else
                this.Opacity = .5;
            
        }

    }
}

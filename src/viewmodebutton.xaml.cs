/*
 * Icon button bound to one MainCommands value. Its image is reloaded whenever MainCommand changes,
 * and a mouse press on the control sends that command to the main window.
 */
using Photooptimizer.classes;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Ash_Lang2.Interop;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Photooptimizer
{
    
    public partial class viewModeButton : UserControl
    {
        private MainCommands m_MainCommand;

        public viewModeButton()
        {
            this.InitializeComponent();
            this.InitIcon();
            this.MouseDown += new MouseButtonEventHandler(UserControl_MouseDown);
        }
        /// <summary>
        /// Passing false leaves the control without the mouse handler, so it shows an icon but
        /// sends no command.
        /// </summary>
        public viewModeButton(bool bEnableEvents)
        {
            this.InitializeComponent();
            this.InitIcon();
            if (bEnableEvents)
                this.MouseDown += new MouseButtonEventHandler(UserControl_MouseDown);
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
            // A nonzero value named X loads the relative URI /Resources/X.png; zero, the default,
            // clears the icon instead of leaving an old one.
            if (m_MainCommand != 0)
            {
                string sIconPath = "/Resources/" + m_MainCommand.ToString() + ".png";
                icon.Source = new BitmapImage(new Uri(sIconPath, UriKind.Relative));
            }
            else
            {
                icon.Source = null;
            }

        }

        void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The second argument is always false here, as in the toolbar button.
            MainWindow.Instance.HandleMainCommands(m_MainCommand, false);
        }
    }
}

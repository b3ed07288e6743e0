/*
 * Menu entry that shows an icon and a translated label for a MainCommands value, binds its
 * IsEnabled to the main window's binding for that command, and runs the command through the main
 * window on mouse down. Setting MainCommand rebuilds all of this; the value 0 means no command and
 * blanks the entry.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

using Photooptimizer.classes;

namespace Photooptimizer
{
    /// <summary>
    /// Interaktionslogik für menuItem.xaml
    /// </summary>
    public partial class menuItem : UserControl
    {
        private MainCommands m_MainCommand;
        ILog log = LogfileManager.Instance.GetCurrentClassLogger();


        public menuItem()
        {
            InitializeComponent();

            this.MouseDown += userControl_MouseDown;
            InitIcon();
        }

        /// <summary>
        /// With bEnableEvents false the entry only displays, and a mouse down runs no command.
        /// </summary>
        public menuItem(bool bEnableEvents)
        {
            InitializeComponent();

            if(bEnableEvents)
                this.MouseDown += userControl_MouseDown;            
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
                try
                {
                    string sIcon = "/Resources/menu_" + m_MainCommand.ToString() + ".png";
                    icon.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(sIcon, UriKind.Relative));
                    label.Content = Globals.GetMenuTranslationObject(m_MainCommand, label, ContentControl.ContentProperty);
                    // Skipped in design mode so the designer does not reach MainWindow.Instance.
                    if (!DesignerProperties.GetIsInDesignMode(this))
                    {
                        // Each assignment of MainCommand replaces this binding with the one for
                        // the new command.
                        SetBinding(IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(m_MainCommand));
                    }
                }
                catch (Exception ex)
                {
                    // A failure in any step above, binding included, is logged and blanks the icon
                    // and the label; a binding that was set before stays in place.
                    log.Exception(ex);
                    icon.Source = null;
                    label.Content = "";
                }
            }
            else
            {
                icon.Source = null;
                label.Content = "";
            }
        }

        private void userControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Instance.HandleMainCommands(m_MainCommand);
        }
    }
}

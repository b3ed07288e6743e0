/*
 * Displays an icon and a translated label for one MainCommands value, and rebuilds both whenever
 * MainCommand is set. The shown code handles no clicks.
 */
using System;
using System.Windows.Controls;
using Photooptimizer.classes;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace Photooptimizer
{
    /// <summary>
    /// Interaktionslogik für listBoxItem.xaml
    /// </summary>
    public partial class listBoxItem : UserControl
    {
        private MainCommands m_MainCommand;
        ILog log = LogfileManager.Instance.GetCurrentClassLogger();


        public listBoxItem()
        {
            InitializeComponent();
            // The command is still 0 here, so this call blanks the icon and the label.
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


        /// <summary>
        /// The value 0 stands for no command and clears both. For a command named X, the icon path
        /// is "/Resources/menu_X.png".
        /// </summary>
        private void InitIcon()
        {
            if (m_MainCommand != 0)
            {
                try
                {
                    string sIcon = "/Resources/menu_" + m_MainCommand.ToString() + ".png";
                    icon.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(sIcon, UriKind.Relative));
                    label.Content = Globals.GetMenuTranslationObject(m_MainCommand, label, ContentControl.ContentProperty);
                }
                catch (Exception ex)
                {
                    // Any failure while loading the icon or translating the label is logged and
                    // leaves the item blank instead of half filled.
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
    }
}

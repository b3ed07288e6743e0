/*
 * Toolbar image button bound to one MainCommands value. Setting MainCommand loads the normal,
 * hover and click images from the assembly's resources, and a click forwards that command to the
 * main window.
 */
using Photooptimizer.classes;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Ash_Lang2.Interop;
using System;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace Photooptimizer
{
    
    public partial class topToolbarButton : UserControl
    {
        private MainCommands m_MainCommand;

        public topToolbarButton()
        {
            this.InitializeComponent();
            this.InitIcon();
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
            // Zero is the enum's default, so the constructor call loads nothing and the images
            // appear only once MainCommand is set.
            if (m_MainCommand != 0)
            {
                string sAsmName = Assembly.GetExecutingAssembly().FullName;
                // File names come from the enum name; for example, a value named X resolves to
                // Resources/TopBarButtonX_normal.png inside this assembly.
                button.NormalImageSource = new BitmapImage(new Uri("pack://application:,,,/" + sAsmName + ";component/Resources/TopBarButton" + m_MainCommand.ToString() + "_normal.png"));
                button.HoverImageSource = new BitmapImage(new Uri("pack://application:,,,/" + sAsmName + ";component/Resources/TopBarButton" + m_MainCommand.ToString() + "_hover.png"));
                button.ClickImageSource = new BitmapImage(new Uri("pack://application:,,,/" + sAsmName + ";component/Resources/TopBarButton" + m_MainCommand.ToString() + "_click.png"));
            }

        }



        private void ImageButton_Click(object sender, EventArgs e)
        {
            MainWindow.Instance.HandleMainCommands(m_MainCommand, false);
        }
    }
}

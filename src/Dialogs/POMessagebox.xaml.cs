/*
 * Shows a modal message box with a caption, text, one of five icons and either Yes/No or a single
 * OK button, plus an optional help link. Result starts false and is set by the Yes, No and close
 * handlers, and HandleShowModal returns it after the dialog closes. HandleShowModalDarkenParent
 * wraps that call in the main window's darken effect so the parent looks dimmed while the box is
 * open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Ash_Lang2.Interop;
using Photooptimizer.classes;

namespace Photooptimizer.Dialogs
{
    /// <summary>
    /// Interaction logic for POMessagebox.xaml
    /// </summary>
    public partial class POMessagebox : PoBaseWindow
    {
        public enum MessageImage { Information, Question, Warning, Error, Delete } // Keep in line with 'icon' below
        public enum MessageButton { YesNo, OK }

        /// <summary>
        /// Stays empty unless a help ID is passed to the constructor, which is also the only case
        /// in which the help control is shown.
        /// </summary>
        private string m_sHelpID = "";

        public POMessagebox(string sTitle, string sMessage, MessageImage mode, MessageButton buttons = MessageButton.YesNo, string sHelpID = "")
        {

            InitializeComponent();
            // Defaults to No, so a dialog closed without any of the button handlers running
            // reports false.
            Result              = false;
            Init                ();
            Owner               = MainWindow.Instance;
            CenterOnParent      (MainWindow.Instance);
            help.Visibility     = Visibility.Hidden;

            if (sHelpID.Length > 0)
            {
                help.Visibility = Visibility.Visible;
                m_sHelpID = sHelpID;
            }

            CaptionLabel.Content= sTitle;

            MessageTextBlock.Text = sMessage;

            string strpngFile = "";
            if (mode == MessageImage.Information) { strpngFile = "/Resources/messageBox_infoPic.png"; }
            if (mode == MessageImage.Question)    { strpngFile = "/Resources/messageBox_questionPic.png"; }
            if (mode == MessageImage.Warning)     { strpngFile = "/Resources/messageBox_warnPic.png"; }
            if (mode == MessageImage.Error)       { strpngFile = "/Resources/messageBox_errorPic.png"; }
            if (mode == MessageImage.Delete)      { strpngFile = "/Resources/messageBox_deletePic.png"; }
            icon.Source = new BitmapImage(new System.Uri(strpngFile, UriKind.Relative));

            // YesNo hides OK, while OK hides Yes and No. closeImage_MouseDown later reads OK's
            // visibility to tell the two modes apart.
            if (buttons == MessageButton.YesNo) { OKButton.Visibility = Visibility.Hidden; }
            else                                { YesButton.Visibility = Visibility.Hidden; NoButton.Visibility = Visibility.Hidden; }

            UpdateLayout        ();
       }

        // Display message box and return true on Yes, false on No
        public bool HandleShowModal()
        {
            ShowDialog();
            return Result;
        }

        //display message box over parent window - darken parent during display
        public bool HandleShowModalDarkenParent()
        {
            // Stays false if showing the dialog throws. The exception is swallowed so that the
            // darken effect is still switched off afterwards.
            bool  status = false;
            MainWindow.Instance.HandleDarkenEffect(true);
            try
            {
                status = HandleShowModal();
            }
            catch (Exception)
            {
            }
            MainWindow.Instance.HandleDarkenEffect(false);
            return status;
        }


        /// <summary>
        /// The protected setter lets derived windows report their own result.
        /// </summary>
        public bool Result { get; protected set; }

        private void OnYesButtonClick(object sender, EventArgs e)
        {
            DialogResult    = true;
            Result          = true;
            Close           ();
        }

        private void OnNoButtonClick(object sender, EventArgs e)
        {
            DialogResult    = false;
            Result          = false;
            Close           ();
        }


        private void HelpButton_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainWindow.Instance.ShowHelp(m_sHelpID);
        }
        private void closeImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // In OK mode, closing through the image counts as OK (true); in Yes/No mode, it counts
            // as No (false).
            if (OKButton.Visibility == Visibility.Visible)
            {
                DialogResult = true;
                Result = true;
            }
            else
            {
                DialogResult = false;
                Result = false;
            }
            
            Close();
        }
    }
}

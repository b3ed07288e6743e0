/*
 * Shows a disclaimer modally and reports whether the user confirmed it. Only a confirmed dialog
 * with the checkbox ticked stores the flag that suppresses it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace Photooptimizer
{
    /// <summary>
    /// Interaction logic for AshuploadDisclaimerDialog.xaml
    /// </summary>
    public partial class AshuploadDisclaimerDialog : Photooptimizer.Dialogs.PoBaseWindow
    {
        public AshuploadDisclaimerDialog()
        {
            InitializeComponent();
            Init();
        }

        public bool HandleShowModal(Window parent)
        {
            // Only the OK handler sets DialogResult to true; the cancel and image buttons close
            // without setting it.
            if( ShowModal(parent) == true )
            {
                if (dontShowCheckBox.IsChecked == true)
                {
                    // The flag is written only on confirmation, so ticking the box and then
                    // cancelling stores nothing.
                    Interop.classes.PoApp.Instance.StoreInt(classes.Globals.REG_DONT_SHOW_ASHUPLOAD_DISCLAIMER, 1);
                }
                return true;
            }
            return false;
        }

        private void onLinkMouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(@"https://www.pelmerel.com/privacy");
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ImageButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}

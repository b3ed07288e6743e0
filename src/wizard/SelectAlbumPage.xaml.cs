/*
 * A wizard page for choosing the upload album. A radio button switches between picking an existing
 * album from a combo box and typing a name for a new one, and the radio handlers enable one input
 * and its label while disabling the other. When moving forward, CanLeavePage either checks the
 * album already in the shared WizardWindowData or replaces it with a new AlbumItem flagged
 * MustBeCreated and named from the edit text.
 */
using Common.Wizard;
using Photooptimizer.Dialogs;
using Photooptimizer.wizard.classes;
using System;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;

namespace Photooptimizer.wizard
{
    /// <summary>
    /// Interaction logic for SelectAlbumPage.xaml
    /// </summary>
    public partial class SelectAlbumPage : UserControl, Common.IWizardPage
    {
        private WizardWindowData data;

        #region IWizardPage Members

        public SelectAlbumPage(WizardWindowData data)
        {
            InitializeComponent();
            this.data = data;
        }

        public bool CanLeavePage(bool nextPage)
        {
            if (!nextPage) 
                return true;
            
            // IsChecked is a nullable bool, and it is compared with true and with false
            // separately. An indeterminate value matches neither check and passes.
            if (SelectAlbumRadioButton.IsChecked == true)
            {
                // Blocks when there is no album, or when its Id is empty and it is not waiting to
                // be created. For example, an album with an empty Id but MustBeCreated set to true
                // passes.
                if (data.Album == null || (data.Album.Id == "" && !data.Album.MustBeCreated))
                {
                    String msgText = Lang._("Photooptimizer.wizard.UploadWizardRunner.SelectAlbumPage.noAlbumSelected.Text", "Please select a valid album for the upload.");
                    POMessagebox msg = new POMessagebox(Lang._("Photooptimizer.wizard.UploadWizardRunner.SelectAlbumPage.noAlbumSelected.Caption", "No album selected"), msgText, POMessagebox.MessageImage.Warning, POMessagebox.MessageButton.OK);
                    msg.HandleShowModal();
                    return false;
                }
            }
            if (SelectAlbumRadioButton.IsChecked == false)
            {
                // An empty Id with MustBeCreated set marks an album that is still to be created
                // under the typed name.
                AlbumItem newAlbum = new AlbumItem("", data.AlbumEditText);
                newAlbum.MustBeCreated = true;
                data.Album = newAlbum;
                // With empty text the page blocks without a message, and Album has already been
                // replaced by this point.
                if (data.AlbumEditText.Equals(""))
                    return false;
            }
            return true;
        }

        public void OnEntered(Boolean nextPage)
        {

        }

        public Common.IWizardPage Next { get; set; }

        public void OnEnter(Boolean nextPage)
        {
            data.HeaderText = Lang._("Photooptimizer.wizard.UploadWizardRunner.SelectAlbumPage.Header","Select or create an album");
            data.HeaderDescription = Lang._("Photooptimizer.wizard.UploadWizardRunner.SelectAlbumPage.HeaderDescription","Please select a given album for the upload or create a new one.");
        }

        public void OnLeave(Boolean nextPage)
        {

        }

        public Common.IWizardPage Prev { get; set; }

        private void RadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked can fire while the XAML is still loading, before these fields
            // are assigned, which is why they are guarded against null.
            if (SelectAlbumComboBox != null && EditAlbumTextBox != null)
            {
                SelectAlbumComboBox.IsEnabled = false;
                SelectAlbumLabel.IsEnabled = false;
                EditAlbumTextBox.IsEnabled = true;
                EditAlbumLabel.IsEnabled = true;
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (SelectAlbumComboBox != null && EditAlbumTextBox != null)
            {
                SelectAlbumComboBox.IsEnabled = true;
                SelectAlbumLabel.IsEnabled = true;
                EditAlbumTextBox.IsEnabled = false;
                EditAlbumLabel.IsEnabled = false;
            }
        }

        public string HelpTopic
        {
            get { return string.Empty; }
        }

        #endregion
    }
}

/*
 * A wizard page in the upload flow where the user names each picture before it is uploaded. On
 * entry it sets the shared header text and description. Its caption-override property relabels the
 * wizard's next button as Upload. It will not move forward while any list item has an empty name.
 */
using System;
using System.Windows.Controls;
using Common.Wizard;
using Photooptimizer.Dialogs;
using Photooptimizer.wizard.classes;
using Ash_Lang2.Interop;

namespace Photooptimizer.wizard
{
    /// <summary>
    /// Interaction logic for PictureNamingPage.xaml
    /// </summary>
    public partial class PictureNamingPage : UserControl, Common.IWizardPage
    {
        private WizardWindowData data;

        public PictureNamingPage(WizardWindowData data)
        {
            this.data = data;
            InitializeComponent();
        }

        #region IWizardPage Members

        public bool CanLeavePage(bool nextPage)
        {
            if (!nextPage)
                return true;
            // Only an empty name blocks navigation. The loop stops at the first such item, and an
            // empty list passes.
            foreach (PictureNamingItem item in pictureNamingListBox.Items)
            {
                if(item.ItemName == "")
                {
                    String msgText = Lang._("Photooptimizer.wizard.UploadWizardRunner.PictureNamingPage.noTitle.Text", "Please supply a valid name for each of the images to be uploaded.");
                    POMessagebox msg = new POMessagebox(Lang._("Photooptimizer.wizard.UploadWizardRunner.PictureNamingPage.noTitle.Caption", "No name specified"), msgText, POMessagebox.MessageImage.Warning, POMessagebox.MessageButton.OK);
                    msg.HandleShowModal();
                    return false;
                }
            }

            return true;
        }
        #region special properties
        /// <summary>
        /// The attribute ties this property to the next button's caption, so that button reads
        /// Upload on this page.
        /// </summary>
        [PageButtonCaptionOverride(PageButtonCaptionOverride.PageButtonTypeEnum.Next)]
        public string NextButtonText
        {
            get { return Lang._("Photooptimizer.wizard.UploadWizardRunner.PictureNamingPage.NextButton", "Upload"); }
        }
        #endregion

        public void OnEntered(Boolean nextPage)
        {

        }

        public Common.IWizardPage Next { get; set; }

        public Common.IWizardPage Prev { get; set; }

        public void OnEnter(Boolean nextPage)
        {
            // The header is set on every entry, in either direction, because other pages write to
            // the same shared fields.
            data.HeaderText = Lang._("Photooptimizer.wizard.UploadWizardRunner.PictureNamingPage.Header","Enter picture descriptions");
            data.HeaderDescription = Lang._("Photooptimizer.wizard.UploadWizardRunner.PictureNamingPage.Description","Please supply a brief description for every image to be uploaded to your stream.");
        }

        public void OnLeave(Boolean nextPage)
        {

        }

        public string HelpTopic
        {
            get { return string.Empty; }
        }

        #endregion
    }
}

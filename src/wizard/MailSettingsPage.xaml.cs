/*
 * A wizard page for mail settings that shares a WizardWindowData object with the other pages. It
 * keeps the maximum-size label and text box enabled only while IsMaxSize is set, both at
 * construction and through the data's PropertyChanged events. When moving forward, CanLeavePage
 * pushes text box values into their bindings and stops navigation with a message box if the size,
 * recipient or subject fails validation. Moving back is never blocked.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Photooptimizer.Dialogs;
using Photooptimizer.wizard.classes;
using Ash_Lang2.Interop;


namespace Photooptimizer.wizard
{
    /// <summary>
    /// Interaction logic for MailSettingsPage.xaml
    /// </summary>
    public partial class MailSettingsPage : UserControl, Common.IWizardPage
    {
        private WizardWindowData data;

        public MailSettingsPage(WizardWindowData data)
        {
            InitializeComponent();
            this.data = data;
            // Subscribing and then applying the current IsMaxSize covers both the initial state
            // and any later changes.
            data.PropertyChanged += data_PropertyChanged;
            MaxSizeLabel.IsEnabled = data.IsMaxSize;
            MaxSizeTextBox.IsEnabled = data.IsMaxSize;
        }

        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to IsMaxSize matters here; other property notifications are ignored.
            if (e.PropertyName.Equals(WizardWindowData.IsMaxSizePropertyName))
            {
                MaxSizeLabel.IsEnabled = data.IsMaxSize;
                MaxSizeTextBox.IsEnabled = data.IsMaxSize;
            }
        }

        #region IWizardPage Members

        public void OnEntered(Boolean nextPage)
        {

        }

        public bool CanLeavePage(bool nextPage)
        {
            if (!nextPage)
                return true;
            // The size field is checked only while a maximum size is enabled, so bad text in a
            // disabled field does not block the page.
            if(data.IsMaxSize)
            {
                // UpdateSource writes the typed text through the binding so its validation rules
                // run, and ValidateWithoutUpdate then reports whether the value passes.
                MaxSizeTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                if (!MaxSizeTextBox.GetBindingExpression(TextBox.TextProperty).ValidateWithoutUpdate())
                {
                    string msgText = Lang._("Photooptimizer.wizard.MainSettingsPage.MaxPixelSize.Message", "Please specify a valid amount for the size in pixels.");
                    POMessagebox msg = new POMessagebox(Lang._("Photooptimizer.wizard.MainSettingsPage.MaxPixelSize.Caption", "Invalid pixel size value"), msgText, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK);
                    msg.HandleShowModal();
                    // Focus goes back to the size field so the user can correct it.
                    MaxSizeTextBox.Focus();
                    return false;
                }
            }
            // Both fields are pushed to the source before either is checked. If either fails, one
            // message covers both and focus goes to the recipient field.
            RecipientTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            SubjectTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            if (!RecipientTextBox.GetBindingExpression(TextBox.TextProperty).ValidateWithoutUpdate() || !SubjectTextBox.GetBindingExpression(TextBox.TextProperty).ValidateWithoutUpdate())
            {
                string msgText = Lang._("Photooptimizer.wizard.MainSettingsPage.EmptyField.Message", "Please enter a valid e-mail address and subject for the mail.");
                POMessagebox msg = new POMessagebox(Lang._("Photooptimizer.wizard.MainSettingsPage.EmptyField.Caption", "E-mail address or subject missing"), msgText, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK);
                msg.HandleShowModal();
                RecipientTextBox.Focus();
                return false;
            }
            return true;
        }

        public Common.IWizardPage Next { get; set; }

        public void OnEnter(Boolean nextPage)
        {

        }

        public void OnLeave(Boolean nextPage)
        {

        }

        public Common.IWizardPage Prev { get; set; }

        public string HelpTopic
        {
            get { return string.Empty; }
        }

        #endregion
    }
}

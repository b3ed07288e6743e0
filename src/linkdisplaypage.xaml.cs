/*
 * Wizard page that lists the items held in the shared WizardWindowData and replaces the wizard
 * header with the upload-finished caption and message. The user can open each link or copy it from
 * a right-click menu. The list is bound on entry and unbound on leave, and failures when opening a
 * link or building the menu are logged instead of thrown.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Photooptimizer.classes;
using Photooptimizer.wizard.classes;

namespace Photooptimizer
{
    /// <summary>
    /// Interaction logic for LinkDisplayPage.xaml
    /// </summary>
    public partial class LinkDisplayPage : UserControl, Common.IWizardPage
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        private WizardWindowData data;

        public LinkDisplayPage(WizardWindowData data)
        {
            InitializeComponent();
            this.data = data;
        }

        /// <summary>
        /// The page sets no conditions, so leaving in either direction is always allowed.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            return true;
        }

        public string HelpTopic
        {
            get { return string.Empty; }
        }

        public Common.IWizardPage Next { get; set; }

        public Common.IWizardPage Prev { get; set; }

        /// <summary>
        /// The header is taken from the data object, so the page shows whatever upload-finished
        /// strings were stored there before entry.
        /// </summary>
        public void OnEnter(bool nextPage)
        {
            this.itemListBox.ItemsSource = data.Items;
            data.HeaderDescription = data.UploadFinishedMessage;
            data.HeaderText = data.UploadFinishedCaption;
        }

        [Common.Wizard.PageButtonEnableOverride(Common.Wizard.PageButtonEnableOverride.PageButtonTypeEnum.Next)]
        public bool NextButtonActive
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Cancel is forced off on this page, while Next stays on.
        /// </summary>
        [Common.Wizard.PageButtonEnableOverride(Common.Wizard.PageButtonEnableOverride.PageButtonTypeEnum.Cancel)]
        public bool CancelButtonActive
        {
            get
            {
                return false;
            }
        }

        public void OnEntered(bool nextPage)
        {
        }

        public void OnLeave(bool nextPage)
        {
            // Unbinding drops the list's reference to data.Items until the page is entered again.
            this.itemListBox.ItemsSource = null;
        }
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TextBlock textBlock = (TextBlock)sender;
                // The displayed text itself is the target passed to Process.Start; if starting it
                // fails, the exception is only logged.
                Process.Start(textBlock.Text);
            }
            catch (System.Exception exc)
            {
                log.Exception(exc);
            }
        }
        private void TextBlock_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TextBlock textBlock = (TextBlock)sender;

                ContextMenu cm = new ContextMenu();

                MenuItem mi = new MenuItem();
                mi.Header = Lang._("Photooptimizer.LinkDisplayPage.CopyLink", "Copy link to clipboard");
                mi.CommandParameter = textBlock.Text;
                mi.Click += item_Click;
                cm.Items.Add(mi);

                // Set placement target and open context menu.
                cm.PlacementTarget = textBlock;
                // A new menu is built on every right-click and attached to the clicked text block,
                // replacing any earlier one.
                textBlock.ContextMenu = cm;
                cm.IsOpen = true;
            }
            catch( System.Exception exc )
            {
                log.Exception(exc);
            }
        }

        private void item_Click(object sender, RoutedEventArgs e)
        {
            // The link arrives here from the right-click handler through CommandParameter.
            string link = (string)((MenuItem)sender).CommandParameter;  
            Clipboard.SetData(DataFormats.Text, link);
        }
    }
}

/*
 * Hosts the red-eye tool's controls and forwards their actions to MainWindow.Instance. The remove
 * button carries the selected circle's index in its Tag. Apply and cancel both end the red-eye
 * action through onEndRedEyeAction, differing in the first argument. Init must run before
 * SetRemoveButtonTag or SetText, because only Init builds the controls they use.
 */
using Ash_Lang2.Interop;
using Photooptimizer.classes;
using Photooptimizer.Interop.classes;
using System;
using System.Windows.Controls;

namespace Photooptimizer.ToolMenuPanels
{
    /// <summary>
    /// Red-eye panel: the editor's hint text, a button that removes the selected eye circle, and
    /// apply.
    /// </summary>
    public partial class RedEyePanel : UserControl, IMenuItemMainSubPanel
    {
        public RedEyePanel()
        {
        }

        public void Init()
        {
            // The constructor does not build the XAML tree, so removeButton and TextBlock exist
            // only after this call.
            InitializeComponent();

            removeButton.Content = Lang._("Photooptimizer.RedEyePanel.Remove", "Remove selected circle");
            // Starts with no circle selected, so the button stays disabled until a circle index is
            // set.
            SetRemoveButtonTag(-1);
            this.UpdateLayout();
        }

        /// <summary>
        /// nIndex is the selected red-eye circle; -1 means none, which disables the button.
        /// </summary>
        public void SetRemoveButtonTag(int nIndex)
        {
            removeButton.Tag = nIndex;
            removeButton.IsEnabled = nIndex >= 0;
        }

        public void SetText(string sText)
        {
            TextBlock.Text = sText;
        }

        private void OnRemoveButtonClick(object sender, EventArgs e)
        {
            // Tag is only ever set as an int by SetRemoveButtonTag, so the cast holds.
            MainWindow.Instance.onRemoveButtonClick((int)removeButton.Tag);
        }

        private void OnApplyButtonClick(object sender, EventArgs e)
        {
            // Same call as cancelAction, but with false as the first argument and the images
            // always updated.
            MainWindow.Instance.onEndRedEyeAction(false, true);
        }

        public void cancelAction(bool bDefault, bool bUpdateImages)
        {
            // bDefault is ignored; only bUpdateImages is passed on.
            MainWindow.Instance.onEndRedEyeAction(true, bUpdateImages);
        }

        public int initPanel()
        {
            return MainWindow.S_OK;
        }

        public bool InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo, int nUserValue)
        {
            return true;
        }

        public void endInit()
        {
        }
    }
}

/*
 * Keeps the file list's arrangement state, 1 for vertical and 0 otherwise, stores it under
 * Globals.REG_FILELISTSTATE and passes it to the list box. Init must run before ArrangeItems,
 * because both apply the state through the list box that Init stores.
 */
using System.Windows;
using System.Windows.Controls;
using Photooptimizer.classes;


namespace Photooptimizer
{
    /// <summary>
    /// Interaktionslogik für fileListStateControl.xaml
    /// </summary>
    public partial class fileListStateControl : UserControl
    {
        IFileListBox m_FilesListBox;
        int m_nState;

        public fileListStateControl()
        {
            InitializeComponent();
            m_nState = 0;
        }

        public void Init(IFileListBox filesListBox)
        {
            m_FilesListBox = filesListBox;

            // Falls back to 1, vertical, when nothing is stored.
            m_nState = MainWindow.Instance.LoadInt(Globals.REG_FILELISTSTATE, 1);

            UpdateVisualState();
        }

        private void UpdateVisualState()
        {
            m_FilesListBox.ChangeVisualMode(m_nState);
        }

        public void ArrangeItems(bool bVertically)
        {
            int newVisualMode = bVertically ? 1 : 0;

            // An unchanged state returns early, so nothing is stored or applied again.
            if (m_nState == newVisualMode)
                return;

            m_nState = newVisualMode;

            MainWindow.Instance.StoreInt(Globals.REG_FILELISTSTATE, m_nState);
            UpdateVisualState();
        }


        /// <summary>
        /// Enables or disables all four list buttons together.
        /// </summary>
        public void SelectButtonsIsEnabeld(bool isEnabled)
        {
            UpDownButton.IsEnabled = isEnabled;
            LeftRightButton.IsEnabled = isEnabled;
            selectallButton.IsEnabled = isEnabled;
            unselectButton.IsEnabled = isEnabled;
        }

    }
}

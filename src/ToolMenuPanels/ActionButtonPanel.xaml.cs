using Photooptimizer.classes;
using Photooptimizer.Controls;
using Photooptimizer.Interop.classes;
using System.Windows.Controls;

namespace Photooptimizer.ToolMenuPanels
{
    /// <summary>
    /// A row of command buttons for a mixed tool-menu entry (rotate/mirror, noise, colour); each
    /// button runs its command directly.
    /// </summary>
    public partial class ActionButtonPanel : UserControl, IMenuItemMainSubPanel
    {
        public ActionButtonPanel()
        {
        }

        public void setActionButtonValues(params MainCommands[] commands)
        {
            InitializeComponent();

            ButtonPanel.Children.Clear();
            foreach (MainCommands command in commands)
            {
                menuItemText button = new menuItemText();
                button.MainCommand = command;
                ButtonPanel.Children.Add(button);
            }
            this.UpdateLayout();
        }

        public int initPanel()
        {
            return MainWindow.S_OK;
        }

        public bool InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo, int nUserValue)
        {
            return true;
        }

        /// <summary>
        /// The buttons apply their commands at once, so there is nothing to undo.
        /// </summary>
        public void cancelAction(bool bDefault, bool bUpdateImages)
        {
        }

        public void endInit()
        {
        }
    }
}

/*
 * Sets the explanation text for the horizontal-alignment tool and ends that action in the main
 * window. Apply passes false and requests image updates; cancel passes true with the caller's
 * update flag.
 */
using Ash_Lang2.Interop;
using Photooptimizer.classes;
using Photooptimizer.Interop.classes;
using System;
using System.Windows.Controls;

namespace Photooptimizer.ToolMenuPanels
{
    /// <summary>
    /// Interaktionslogik für HorizontalAlignPanel.xaml
    /// </summary>
    public partial class HorizontalAlignPanel : UserControl, IMenuItemMainSubPanel
    {
        public HorizontalAlignPanel()
        {   
        }

        public int initPanel()
        {
            // In this panel, controls are built in initPanel, so initPanel must run before the
            // text is set or a button is clicked.
            InitializeComponent();

            TextBlock.Text = Lang._("Photooptimizer.CutAndScalePopupWindow.Explanation", "Then, drag the two points to adjust the rotation angle.");
            this.UpdateLayout();

            return MainWindow.S_OK;            
        }
        
        public bool InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo, int nUserValue)
        {
            return true;
        }

        public void endInit()
        {
        }

        private void OnApplyButtonClick(object sender, EventArgs e)
        {
            MainWindow.Instance.onEndHorizontalAlignAction(false, true);
        }

        public void cancelAction(bool bDefault, bool bUpdateImages)
        {
            MainWindow.Instance.onEndHorizontalAlignAction(true, bUpdateImages);
        }
    }
}

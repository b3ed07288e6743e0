/*
 * Runs the crop panel. setActionHandler builds the controls, restores the saved aspect-ratio mode,
 * checks the matching radio button and resets the live cutting handler with that mode. Clicking a
 * radio button reads the mode from the button's Tag, saves it and sends it to the handler. Apply
 * and cancel end the cut action in the main window; a cancel with bDefault also resets the saved
 * mode to none.
 */
using Ash_Lang2.Interop;
using Photooptimizer.classes;
using Photooptimizer.Interop.classes;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Photooptimizer.ToolMenuPanels
{
    /// <summary>
    /// Interaktionslogik für CutPanel.xaml
    /// </summary>
    public partial class CutPanel : UserControl, IMenuItemMainSubPanel
    {
        /// <summary>
        /// Current aspect-ratio mode, one of the AspectRatioMode constants; this value is both
        /// saved and sent to the handler.
        /// </summary>
        private int m_nAspectRatioMode;
        private ILiveCuttingActionHandler m_LiveCuttingActionHandler;

        public CutPanel()
        {   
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

        public int setActionHandler(ILiveCuttingActionHandler liveCuttingActionHandler)
        {
            // Controls are built here, so setActionHandler must run before any radio button can
            // raise a click.
            InitializeComponent();

            m_nAspectRatioMode = Photooptimizer.classes.cut.AspectRatioMode.NONE;
            m_LiveCuttingActionHandler = liveCuttingActionHandler;
            TextBlock.Text = Lang._("Photooptimizer.CutPopupWindow.Explanation", "Drag the corners to adjust the size of the selection rectangle.");
            TextBlock.UpdateLayout();

            m_nAspectRatioMode = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_CUT_ASPECTRATIOMODE, Photooptimizer.classes.cut.AspectRatioMode.NONE);
            // Any loaded value that matches no listed case checks the "none" button, but
            // m_nAspectRatioMode keeps the loaded value, and that value is passed to Reset.
            switch (m_nAspectRatioMode)
            {
                case Photooptimizer.classes.cut.AspectRatioMode.ORIGINAL_IMAGE_RATIO:
                    radioButtonOriginal.IsChecked = true;
                    break;
                case Photooptimizer.classes.cut.AspectRatioMode.ASPECT_1_1:
                    radioButton1_1.IsChecked = true;
                    break;
                case Photooptimizer.classes.cut.AspectRatioMode.ASPECT_2_3:
                    radioButton2_3.IsChecked = true;
                    break;
                case Photooptimizer.classes.cut.AspectRatioMode.ASPECT_4_5:
                    radioButton4_5.IsChecked = true;
                    break;
                case Photooptimizer.classes.cut.AspectRatioMode.ASPECT_16_9:
                    radioButton16_9.IsChecked = true;
                    break;
                case Photooptimizer.classes.cut.AspectRatioMode.ASPECT_4_3:
                    radioButton4_3.IsChecked = true;
                    break;
                default:
                    radioButtonNone.IsChecked = true;
                    break;
            }
            m_LiveCuttingActionHandler.Reset(m_nAspectRatioMode, 0.02);

            return MainWindow.S_OK;
        }

        private void handleUpdateImage()
        {
            // The handler is null until setActionHandler has run.
            if (m_LiveCuttingActionHandler != null)
            {
                m_LiveCuttingActionHandler.UpdateCuttingAction(m_nAspectRatioMode);
            }
        }

        private void radioButton_Click(object sender, RoutedEventArgs e)
        {
	        RadioButton radioButton = sender as RadioButton;
            // Each radio button's Tag must hold its integer mode as text; int.Parse throws on
            // anything else.
            m_nAspectRatioMode = int.Parse(radioButton.Tag.ToString());
            MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_CUT_ASPECTRATIOMODE, m_nAspectRatioMode);
	        handleUpdateImage();
        }

        private void OnApplyButtonClick(object sender, EventArgs e)
        {
            // Apply passes false as the first flag and always requests image updates; the saved
            // mode stays as last chosen.
            MainWindow.Instance.onEndCutAction(false, true);
        }

        public void cancelAction(bool bDefault, bool bUpdateImages)
        {
            MainWindow.Instance.onEndCutAction(true, bUpdateImages);
            // Only a default cancel clears the saved mode; otherwise setActionHandler restores the
            // last choice next time.
            if (bDefault == true)
            {
                m_nAspectRatioMode = Photooptimizer.classes.cut.AspectRatioMode.NONE;
                MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_CUT_ASPECTRATIOMODE, m_nAspectRatioMode);
            }
        }
    }
}

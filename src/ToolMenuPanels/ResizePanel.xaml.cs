/*
 * Lets the user pick a new pixel size for the loaded image with the aspect ratio locked, then runs
 * the engine's resize command through MainWindow. HandleShow builds the controls, reads the real
 * image size and fills both boxes from the stored long-side length. Each box's TextChanged handler
 * recomputes the other box from the real size, and m_bBlocked stops the two handlers from feeding
 * each other. After applying, HandleShow runs again so the boxes start from the new image size.
 */
using Ash_Lang2.Interop;
using Photooptimizer.classes;
using Photooptimizer.Interop.classes;
using System;
using System.Windows.Controls;

namespace Photooptimizer.ToolMenuPanels
{
    /// <summary>
    /// Resize: a new width and height in pixels with the proportions kept, applied through the
    /// engine's resize command. The last size is remembered as the length of the longer side.
    /// </summary>
    public partial class ResizePanel : UserControl, IMenuItemMainSubPanel
    {
        /// <summary>
        /// Pixel size of the loaded image and the base for every proportion; -1 x -1 when none is
        /// loaded.
        /// </summary>
        private System.Windows.Size m_RealSize;
        /// <summary>
        /// True while the code itself writes the text boxes, so their TextChanged handlers ignore
        /// those writes.
        /// </summary>
        private bool m_bBlocked;

        public ResizePanel()
        {
        }

        public void HandleShow()
        {
            InitializeComponent();

            m_bBlocked = true;
            TextBlock.Text = Lang._("Photooptimizer.ResizePanel.Explanation", "Enter the new size in pixels. The proportions are kept.");
            WidthLabel.Content = Lang._("Photooptimizer.Param.Width", "Width");
            HeightLabel.Content = Lang._("Photooptimizer.Param.Height", "Height");

            // -1 x -1 means that no image is loaded.
            m_RealSize = MainWindow.Instance.GetRealImageSize();
            // With no image the whole panel is disabled and the boxes are not filled.
            IsEnabled = m_RealSize.Width > 0 && m_RealSize.Height > 0;
            if (IsEnabled)
            {
                double fLongSide = Math.Max(m_RealSize.Width, m_RealSize.Height);
                // The stored long side defaults to the current one, which gives a scale of 1.
                // Example: a 4000x3000 image with 2000 stored gives 0.5, so the boxes show 2000
                // and 1500.
                double fScale = MainWindow.Instance.LoadInt(Globals.REG_RESIZE_SIZE, (int)fLongSide) / fLongSide;
                WidthTextBox.Text = ScaledSide(m_RealSize.Width, fScale).ToString();
                HeightTextBox.Text = ScaledSide(m_RealSize.Height, fScale).ToString();
            }
            m_bBlocked = false;
        }

        private static int ScaledSide(double fSide, double fScale)
        {
            // Rounds to the nearest pixel but never below 1, so a tiny scale cannot give a zero
            // side.
            return Math.Max(1, (int)Math.Round(fSide * fScale));
        }

        private void WidthTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int nWidth;
            // Ignores its own writes and any entry that is not a positive integer, leaving the
            // height box as it is.
            if (m_bBlocked || !int.TryParse(WidthTextBox.Text, out nWidth) || nWidth <= 0)
                return;
            m_bBlocked = true;
            // The division is in double because the size is double. Example: typing 1000 for a
            // 4000x3000 image gives a height of 750.
            HeightTextBox.Text = ScaledSide(m_RealSize.Height, nWidth / m_RealSize.Width).ToString();
            m_bBlocked = false;
        }

        private void HeightTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int nHeight;
            if (m_bBlocked || !int.TryParse(HeightTextBox.Text, out nHeight) || nHeight <= 0)
                return;
            m_bBlocked = true;
            // Mirror of the width handler. Example: typing 600 for a 4000x3000 image gives a width
            // of 800.
            WidthTextBox.Text = ScaledSide(m_RealSize.Width, nHeight / m_RealSize.Height).ToString();
            m_bBlocked = false;
        }

        private void OnApplyButtonClick(object sender, EventArgs e)
        {
            int nWidth, nHeight;
            // Both boxes must hold positive integers, or nothing happens.
            if (!int.TryParse(WidthTextBox.Text, out nWidth) || !int.TryParse(HeightTextBox.Text, out nHeight) || nWidth <= 0 || nHeight <= 0)
                return;

            // Remembers only the longer requested side; HandleShow turns it back into a scale for
            // whichever image is loaded next.
            MainWindow.Instance.StoreInt(Globals.REG_RESIZE_SIZE, Math.Max(nWidth, nHeight));
            int nResult = MainWindow.Instance.HandleDoCommand6iEndlessProgress((ulong)MainCommands.resize, 2, nWidth, nHeight, 0, 0, 0, 0);
            // Result codes as for direct commands: above 0 the image changed, above 1 its size.
            MainWindow.Instance.HandleShowError(nResult);
            // Example: a result of 2 passes true, true, true; a result of 1 passes true, true,
            // false; 0 or below passes false, true, false.
            MainWindow.Instance.updateImages(nResult > 0, true, nResult > 1);
            MainWindow.Instance.HandleUpdateEnable();
            // Rereads the now changed image size and refills the boxes. The stored long side
            // equals the new long side, so the scale is 1.
            HandleShow();
        }

        /// <summary>
        /// Nothing is previewed, so there is nothing to undo.
        /// </summary>
        public void cancelAction(bool bDefault, bool bUpdateImages)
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
    }
}

/*
 * Shows a modal result dialog after photo optimization, with one of five icons and messages picked
 * from an integer level and from whether a batch or a single photo was processed. The constructor
 * sets the icon and text once. The OK button writes the user's "don't show again" choice to a
 * setting, and the key it uses depends on the same batch flag. HandleShowModal blocks until OK or
 * the close image sets DialogResult, then returns it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Ash_Lang2.Interop;
using Photooptimizer.classes;
namespace Photooptimizer.Dialogs
{
    /// <summary>
    /// Interaction logic for FeedbackDialog.xaml
    /// </summary>
    public partial class FeedbackDialog : PoBaseWindow
    {
        /// <summary>
        /// Kept from the constructor so the OK handler knows which show-feedback setting to write.
        /// </summary>
        private bool    m_bIsBatchProcess;

        public FeedbackDialog(int level, bool isBatchProcessing)
            :
            base()
        {
            // Must run before setIcon and setText, which write to the icon and LevelTextBlock
            // elements it creates.
            InitializeComponent();
            Init();
            Owner          = MainWindow.Instance;
            CenterOnParent(MainWindow.Instance);
            m_bIsBatchProcess = isBatchProcessing;
            setIcon(level);
            setText(level,m_bIsBatchProcess);
            
            UpdateLayout        ();
       }

        
        /// <summary>
        /// Maps the level into five bands: below 5, exactly 5, 6 or 7, exactly 8, and above 8; for
        /// example level 7 picks level_3.png. The conditions do not overlap and together cover
        /// every int, so exactly one path is assigned.
        /// </summary>
        private void setIcon(int level)
        {
            string sPhotoName = "";

            if (level < 5) { sPhotoName = "/Resources/level_1.png"; }
            if (level == 5) { sPhotoName = "/Resources/level_2.png"; }
            if ((level == 6) || (level == 7)) { sPhotoName = "/Resources/level_3.png"; }
            if (level == 8) { sPhotoName = "/Resources/level_4.png"; }
            if (level > 8) { sPhotoName = "/Resources/level_5.png"; }

            // Load the image from a file relatively to the project
            icon.Source = new BitmapImage(new Uri(sPhotoName,UriKind.Relative));

        }

        /// <summary>
        /// Uses the same five level bands as setIcon so the picture and the text stay paired; the
        /// batch flag only switches between plural and singular wording. Each Lang._ call passes a
        /// localization key together with English text.
        /// </summary>
        private void setText(int level, bool isBatchProcessing)
        {
            string sText = "";

            
            if (isBatchProcessing)
            {
                if (level < 5) { sText = Lang._("Photooptimizer.Feedback.BatchProcessing.Level1", "That was easy!\nThese photos were already in excellent condition but we still enhanced a few minor details!"); }
                if (level == 5) { sText = Lang._("Photooptimizer.Feedback.BatchProcessing.Level2", "Minor changes\nThese photos were okay but there were some aspects we improved upon!"); }
                if ((level == 6) || (level == 7)) { sText = Lang._("Photooptimizer.Feedback.BatchProcessing.Level3", "That took some effort!\nWe had to optimize various settings to make these photos look decent!"); }
                if (level == 8) { sText = Lang._("Photooptimizer.Feedback.BatchProcessing.Level4", "Multi-optimization required\nWe had to adjust several parameters to enhance these photos!"); }
                if (level > 8) { sText = Lang._("Photooptimizer.Feedback.BatchProcessing.Level5", "Photos rescued!\nThat was a lot of work but we still managed to make the most out of your photos!"); }

            }
            else // single photo window
            {
                if (level < 5) { sText = Lang._("Photooptimizer.Feedback.SingleProcessing.Level1", "That was easy!\nThis photo was already in excellent condition but we still enhanced a few minor details!"); }
                if (level == 5) { sText = Lang._("Photooptimizer.Feedback.SingleProcessing.Level2", "Minor changes\nThis photo was okay but there were some aspects we improved upon!"); }
                if ((level == 6) || (level == 7)) { sText = Lang._("Photooptimizer.Feedback.SingleProcessing.Level3", "That took some effort!\nWe had to optimize various settings to turn this into a decent photo!"); }
                if (level == 8) { sText = Lang._("Photooptimizer.Feedback.SingleProcessing.Level4", "Multi-optimization required\nWe had to adjust several parameters to enhance this photo!"); }
                if (level > 8) { sText = Lang._("Photooptimizer.Feedback.SingleProcessing.Level5", "Photo rescued!\nThat was a lot of work but we still managed to make the most out of your photo!"); }

            }
            LevelTextBlock.Text = sText;
        }


        public bool HandleShowModal()
        {
            // Blocks until the window closes. OK sets DialogResult to true and the close image
            // sets it to false, and the cast to bool relies on one of them having set it.
            ShowDialog();
            return (bool)DialogResult;
        }

        private void OnOkButtonClick(object sender, EventArgs e)
        {
            DialogResult = true;
            if (m_bIsBatchProcess)
            {
                // The checkbox means "don't show again", so its value is inverted before storing:
                // checked stores false. A null (indeterminate) state is passed through as null.
                MainWindow.Instance.StoreBool(Globals.REG_SHOW_PROCESSINGFEEDBACK, (dontShowCheckBox.IsChecked == null) ? (bool?)null : !((bool)dontShowCheckBox.IsChecked));
            }
            else
            {
                 MainWindow.Instance.StoreBool(Globals.REG_SHOW_SINGLEFEEDBACK, (dontShowCheckBox.IsChecked == null) ? (bool?)null : !((bool)dontShowCheckBox.IsChecked)); 
            }
            Close();
        }


        /// <summary>
        /// Closing through the image counts as a cancel and leaves the stored setting untouched.
        /// </summary>
        private void closeImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}

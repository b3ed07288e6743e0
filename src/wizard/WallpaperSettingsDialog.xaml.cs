/*
 * Lets the user choose a wallpaper layout out of five modes: stretch, center, tile, fit and fill.
 * Index 0 to 4 selects the same mode in three parallel arrays: preview images, localized
 * descriptions and radio buttons. OnEnter loads the stored mode, limits it to what the operating
 * system supports and checks the matching radio button. A radio button's Checked event changes the
 * mode and refreshes the preview, and OnLeave writes the mode back to storage. GetMode exposes the
 * current index to the caller.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;
using Ash_Lang2.Interop;

namespace Photooptimizer.wizard
{
	/// <summary>
	/// Interaction logic for WallpaperSettingsDialog.xaml
    /// </summary>
    public partial class WallpaperSettingsDialog : UserControl, Common.IWizardPage
    {
        /// <summary>
        /// Current mode index, kept within 0 to 4 by the clamp in OnEnter.
        /// </summary>
        private int m_nMode = 0;
        /// <summary>
        /// Parallel arrays indexed by mode; all three must keep the same order: stretch, center,
        /// tile, fit, fill.
        /// </summary>
        private ImageSource[] m_Images = new ImageSource[5];
        private string[] m_Descriptions = new string[5];
        private RadioButton[] m_RadioButtons = new RadioButton[5];

        public WallpaperSettingsDialog()
        {
            InitializeComponent();

            // Pack URIs need the assembly name to find the embedded PNG resources.
            String strAssemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
            m_Images[0] = new BitmapImage(new Uri("pack://application:,,,/" + strAssemblyName + ";component/Resources/wallpaper_stretch.png"));
            m_Images[1] = new BitmapImage(new Uri("pack://application:,,,/" + strAssemblyName + ";component/Resources/wallpaper_center.png"));
            m_Images[2] = new BitmapImage(new Uri("pack://application:,,,/" + strAssemblyName + ";component/Resources/wallpaper_tile.png"));
            m_Images[3] = new BitmapImage(new Uri("pack://application:,,,/" + strAssemblyName + ";component/Resources/wallpaper_fit.png"));
            m_Images[4] = new BitmapImage(new Uri("pack://application:,,,/" + strAssemblyName + ";component/Resources/wallpaper_fill.png"));

            m_Descriptions[0] = Lang._("Photooptimizer.WallpaperSettingsDialog.StrechVerticalHorizontal","Wallpaper is stretched vertically and horizontally to fit the screen.");
            m_Descriptions[1] = Lang._("Photooptimizer.WallpaperSettingsDialog.Centered", "Wallpaper is centered on the screen.");
            m_Descriptions[2] = Lang._("Photooptimizer.WallpaperSettingsDialog.AcrossScreen", "Wallpapers will be tiled across the screen.");
            m_Descriptions[3] = Lang._("Photooptimizer.WallpaperSettingsDialog.ResizeToFit", "Wallpapers will be resized to fit the screen while preserving their aspect ratios.");
            m_Descriptions[4] = Lang._("Photooptimizer.WallpaperSettingsDialog.RemainAspect", "Wallpapers will be resized and cropped to fit the screen while preserving their aspect ratios.");

            m_RadioButtons[0] = radio_stretch;
            m_RadioButtons[1] = radio_center;
            m_RadioButtons[2] = radio_tile;
            m_RadioButtons[3] = radio_fit;
            m_RadioButtons[4] = radio_fill;
        }

        public void UpdateImage()
        {
            // Shows the preview and description for m_nMode.
            previewImage.Source = m_Images[m_nMode];
            description.Text = m_Descriptions[m_nMode];
            // Forces an immediate layout pass and redraw so the new preview appears at once.
            this.UpdateLayout();
            this.InvalidateVisual();
        }

        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radio = sender as RadioButton;
            // The button's Tag must hold the mode index as text ("0" to "4"), matching the array
            // order; other text makes int.Parse throw.
            m_nMode = int.Parse(radio.Tag.ToString());
            UpdateImage();
        }

        #region IWizardPage Members
        public void OnEntered(bool nextPage)
        {
        }

        public bool CanLeavePage(bool nextPage)
        {
            return true;
        }

        public Common.IWizardPage Next { get; set; }

        /// <summary>
        /// Attribute that marks this property as the override for the wizard's Next button; it
        /// always returns true, so Next is never blocked here.
        /// </summary>
        [Common.Wizard.PageButtonEnableOverride(Common.Wizard.PageButtonEnableOverride.PageButtonTypeEnum.NEXT)]
        public bool NextButtonEnabled
        {
            get { return true; }
        }

        public void OnEnter(bool nextPage)
        {
            m_nMode = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_WALLPAPER_MODE, 0);

            // Windows XP gets only the first three modes, so fit and fill are hidden and the
            // highest index becomes 2.
            bool bIsWindowsXP = Peru.System.IsWinXP();
            int nMax = (bIsWindowsXP) ? 2 : 4;

            if (bIsWindowsXP)
            {
                radio_fit.Visibility = Visibility.Hidden;
                radio_fill.Visibility = Visibility.Hidden;
            }

            // Clamps the stored value into the valid range. For example, a stored 4 on XP becomes
            // min(4, 2) = 2 (tile), and a stored -1 becomes 0.
            m_nMode = Math.Max(Math.Min(m_nMode, nMax), 0);
            // Checking a button that is already checked raises no Checked event, so UpdateImage is
            // also called directly below.
            m_RadioButtons[m_nMode].IsChecked = true;

            UpdateImage();
        }

        public int GetMode()
        {
            return m_nMode;
        }

        public void OnLeave(bool nextPage)
        {
            // Stores the chosen mode whichever way the page is left, and OnEnter reads it back the
            // next time.
            MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_WALLPAPER_MODE, m_nMode);
        }

        public Common.IWizardPage Prev { get; set; }

        public string HelpTopic
        {
            get { return string.Empty; }
        }

        #endregion
    }
}

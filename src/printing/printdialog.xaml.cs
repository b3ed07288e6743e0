/*
 * Drives the print preview window. A PrintingPageData object is the DataContext and holds the
 * user's settings. Every change it reports goes through m_data_PropertyChanged, which pushes the
 * values to a PrintRasterizedPaginator and to the page visual being previewed. HandleShowModal
 * loads saved settings stored as integer thousandths, shows the dialog, and writes them back only
 * when the user confirms. Page changes rebuild the preview after a progress indicator animation
 * and load the page's images on a background worker, discarding results for pages the user has
 * already left.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Photooptimizer.printing.classes;
using Color = System.Windows.Media.Color;
using Common;
using System.Windows.Threading;

namespace Photooptimizer.printing
{
    /// <summary>
    /// Interaktionslogik für PrintDialog.xaml
    /// </summary>
    public partial class PrintDialog : Dialogs.PoBaseWindow
    {
        /// <summary>
        /// Holds the settings shown in the dialog, and it is also the DataContext, so the bindings
        /// and this class share one instance.
        /// </summary>
        PrintingPageData m_data;
        /// <summary>
        /// This paginator is used both for the preview pages and, through Paginator, for the final
        /// print job.
        /// </summary>
        PrintRasterizedPaginator m_paginator;

        public PrintDialog(Peru.Uri[] uris)
        {
            InitializeComponent();
            Init();

            this.Owner = MainWindow.Instance;
            this.SizeChanged += new SizeChangedEventHandler(PrintDialog_SizeChanged);
            // Image loading is turned off for the preview, and PrintButton_Click turns it back on
            // just before closing with a true result.
            m_paginator = new PrintRasterizedPaginator(uris);
            m_paginator.NoImageLoading = true;
            m_paginator.PagesChanged += new PagesChangedEventHandler(m_paginator_PagesChanged);


            m_data = new PrintingPageData();
            this.DataContext = m_data;
            // The handler is attached before the paginator values and page index below are set, so
            // those assignments can already reach it.
            m_data.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(m_data_PropertyChanged);
            m_paginator.PicturesPerPage = m_data.PicturesPerPage.Count;
            m_paginator.PicturesPerColumn = m_data.PicturesPerPage.ColCount;
            m_data.CurrentPageIndex = 0;
            // MaxPages is read once here and again on every PagesChanged event.
            m_data.MaxPages = m_paginator.PageCount;
            Loaded += new RoutedEventHandler(PrintDialog_Loaded);
        }

        void PrintDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualWidth and ActualHeight hold real values only after layout, so the size is
            // taken in Loaded and again on every size change.
            m_data.WindowSize = new Size(ContentAreaBackground.ActualWidth, ContentAreaBackground.ActualHeight);
            updateMargins();
        }

        public Boolean HandleShowModal()
        {
            // Settings are stored as integers in thousandths, so a stored 25 becomes 0.025, and
            // the default is DefaultMargin times 1000, truncated.
            m_data.TopMargin = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_TOP_MARGIN, (int)(PrintingPageData.DefaultMargin * 1000)) / 1000.0;
            m_data.LeftMargin = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_LEFT_MARGIN, (int)(PrintingPageData.DefaultMargin * 1000)) / 1000.0;
            m_data.BottomMargin = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_BOTTOM_MARGIN, (int)(PrintingPageData.DefaultMargin * 1000)) / 1000.0;
            m_data.RightMargin = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_RIGHT_MARGIN, (int)(PrintingPageData.DefaultMargin * 1000)) / 1000.0;
            m_data.ImageSpacing = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_IMAGE_SPACING, (int)(PrintingPageData.DefaultMargin * 1000)) / 1000.0;
            // Without a stored value, the image size becomes int.MaxValue / 1000.0, about
            // 2147483.647.
            m_data.ImageSizeHeight = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_IMAGE_SIZE_HEIGHT, int.MaxValue) / 1000.0;
            m_data.ImageSizeWidth = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_IMAGE_SIZE_WIDTH, int.MaxValue) / 1000.0;
            // Flags are stored as 1 or 0, and any other stored number reads as false.
            m_data.ShowGridLines = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_SHOW_GRIDLINES, 0) == 1;
            m_data.IsImageSpacingEnabled = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_IMAGE_SPACING_ENABLED, 1) == 1;
            // One of two storyboard resources runs, depending on the loaded flag.
            if (m_data.IsImageSpacingEnabled)
                BeginStoryboard((Storyboard)Resources["enableBetweenImages"]);
            else
                BeginStoryboard((Storyboard)Resources["disableBetweenImages"]);
            // The saved count selects the first combo entry with the same Count, and if none
            // matches, PicturesPerPage keeps its current value.
            int imagesPerPage = MainWindow.Instance.LoadInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_IMAGES_PER_PAGE, 1);
            foreach (PicturesPerPage curIPP in m_data.PicturesPerPageCombo)
            {
                if (curIPP.Count == imagesPerPage)
                {
                    m_data.PicturesPerPage = curIPP;
                    break;
                }
            }
            // Settings are written back only when ShowDialog returns true, so cancelling or
            // closing leaves the stored values untouched.
            Boolean ret = this.ShowDialog() == true;
            if (ret)
            {
                // Values are multiplied by 1000 and truncated, so 0.0259 is stored as 25.
                MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_TOP_MARGIN, (int)(m_data.TopMargin * 1000));
                MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_LEFT_MARGIN, (int)(m_data.LeftMargin * 1000));
                MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_RIGHT_MARGIN, (int)(m_data.RightMargin * 1000));
                MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_BOTTOM_MARGIN, (int)(m_data.BottomMargin * 1000));
                MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_IMAGE_SPACING, (int)(m_data.ImageSpacing * 1000));
                MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_IMAGE_SIZE_HEIGHT, (int)(m_data.ImageSizeHeight * 1000));
                MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_IMAGE_SIZE_WIDTH, (int)(m_data.ImageSizeWidth * 1000));
                MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_SHOW_GRIDLINES, m_data.ShowGridLines ? 1 : 0);
                MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_IMAGE_SPACING_ENABLED, m_data.IsImageSpacingEnabled ? 1 : 0);
                MainWindow.Instance.StoreInt(Photooptimizer.classes.Globals.REG_PRINTDIALOG_IMAGES_PER_PAGE, m_data.PicturesPerPage.Count);
            }
            return ret;
        }

        public PrintRasterizedPaginator Paginator
        {
            get { return m_paginator; }
        }

        void PrintDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_data.WindowSize = new Size(ContentAreaBackground.ActualWidth, ContentAreaBackground.ActualHeight);
            updateMargins();
        }

        /// <summary>
        /// Keeps the page count shown in the dialog in step with the paginator.
        /// </summary>
        void m_paginator_PagesChanged(object sender, PagesChangedEventArgs e)
        {
            m_data.MaxPages = m_paginator.PageCount;
        }

        void m_data_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Margin changes only need the layout refreshed.
            if (e.PropertyName.Equals("TopMargin") ||
                e.PropertyName.Equals("BottomMargin") ||
                e.PropertyName.Equals("LeftMargin") ||
                e.PropertyName.Equals("RightMargin"))
            {
                updateMargins();
            }
            else if (e.PropertyName.Equals("PicturesPerPage"))
            {
                // A new layout is copied to the paginator, and then the view goes back to the
                // first page. When m_data reports that index change, the CurrentPageIndex branch
                // below rebuilds the preview.
                m_paginator.PicturesPerPage = m_data.PicturesPerPage.Count;
                m_paginator.PicturesPerColumn = m_data.PicturesPerPage.ColCount;
                m_data.CurrentPageIndex = 0;
            }
            else if (e.PropertyName.Equals("CurrentPageIndex")) {
                
                // The indicator starts before any page work so that it is visible while the page
                // is built.
                Storyboard showIndicator = (Storyboard)Resources["ShowProgressIndicator"];
                BeginStoryboard(showIndicator);
                // The index is captured so that later steps can tell whether the user moved to
                // another page in the meantime.
                int currentPage = m_data.CurrentPageIndex;
                // delay, otherwise the indicator doesn't show
                DispatcherTimer dt = new DispatcherTimer();
                // The timer fires once: it stops itself first, then builds the page only if the
                // captured index is still current. That check is repeated after GetPage returns.
                dt.Tick += new EventHandler(delegate(Object s2, EventArgs args2)
                {
                    ((DispatcherTimer)s2).Stop();
                    if (currentPage == m_data.CurrentPageIndex)
                    {
                        DocumentPage dp = m_paginator.GetPage(m_data.CurrentPageIndex);
                        if (currentPage == m_data.CurrentPageIndex)
                        {
                            m_data.CurrentPage = (UserControl)dp.Visual;
                            updateMargins();
                            POBackgroundWorker bw = new POBackgroundWorker(false);
                            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(delegate(Object s3, System.ComponentModel.DoWorkEventArgs arg)
                            {
                                // The page index passed to RunWorkerAsync comes back as Result, so
                                // the completion handler can compare it with the page now showing.
                                arg.Result = arg.Argument;
                                m_paginator.SetImagesForPage(m_data.CurrentPage, m_data.CurrentPageIndex, m_paginator.IsPortrait, true);
                            });
                            bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(delegate(Object s3, System.ComponentModel.RunWorkerCompletedEventArgs arg)
                            {
                                // Only a result for the page still showing refreshes the layout
                                // and hides the indicator, so finished work for a page already
                                // left changes nothing.
                                if ((Int32)arg.Result == m_data.CurrentPageIndex)
                                {
                                    updateMargins();
                                    BeginStoryboard((Storyboard)Resources["HideProgressIndicator"]);
                                }
                            });
                            bw.RunWorkerAsync(currentPage);
                        }
                    }
                });
                // Duration.TimeSpan needs the ShowProgressIndicator storyboard to have a fixed
                // duration, and the delay then equals that animation's length.
                dt.Interval = showIndicator.Duration.TimeSpan;
                dt.Start();
                
            }
            else if (e.PropertyName.Equals("ImageSpacing") ||
                     e.PropertyName.Equals("ImageSizeWidth") ||
                     e.PropertyName.Equals("ImageSizeHeight") ||
                     e.PropertyName.Equals("IsImageSpacingEnabled"))
            {
                updateMargins();
            }
            else if (e.PropertyName.Equals("ShowGridLines"))
            {
                // The paginator gets the flag for printed pages, while the visible preview gets a
                // fade animation instead of a rebuild.
                m_paginator.ShowGridLines = m_data.ShowGridLines;
                if (m_data.CurrentPage != null)
                {
                    doFadeAnimation(m_data.CurrentPage, "gridLines", m_data.ShowGridLines);
                }
            }
        }

        /// <summary>
        /// Reads the non-public instance field gridLines of the page visual by reflection, and
        /// nothing happens if that type has no such field. The control is made visible before
        /// either storyboard starts, so a fade-in has something to show.
        /// </summary>
        private void doFadeAnimation(Visual visual, string controlName, Boolean fadeIn)
        {
            System.Reflection.FieldInfo gridLines = visual.GetType().GetField("gridLines",
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic);
            if (gridLines != null)
            {
                ContentControl control = (ContentControl)gridLines.GetValue(visual);
                control.Visibility = System.Windows.Visibility.Visible;
                if (fadeIn)
                    control.BeginStoryboard((Storyboard)Resources["elementFadeInStoryboard"]);
                else
                    control.BeginStoryboard((Storyboard)Resources["elementFadeOutStoryboard"]);
            }
        }

        void updateMargins()
        {
            // Without a preview page there is nothing to lay out, so even the paginator factors
            // stay unchanged until a page exists.
            if (m_data.CurrentPage == null)
                return;
            // The paginator receives the margins as factors, while the preview page below gets
            // them converted to pixels.
            m_paginator.MarginFactors = new Thickness(
                m_data.LeftMarginFactor,
                m_data.TopMarginFactor,
                m_data.RightMarginFactor,
                m_data.BottomMarginFactor);
            m_paginator.HImageSpacingFactor = m_data.ImageSpacingHeightFactor;
            m_paginator.VImageSpacingFactor = m_data.ImageSpacingWidthFactor;
            m_paginator.ImageSizeWidthFactor = m_data.ImageSizeWidthFactor;
            m_paginator.ImageSizeHeightFactor = m_data.ImageSizeHeightFactor;

            // The factors are scaled by the preview page size, so PageWidth 400 and
            // LeftMarginFactor 0.05 give a left margin of 20.
            m_data.CurrentPage.Margin = new Thickness(m_data.PageWidth * m_data.LeftMarginFactor,
                m_data.PageHeight * m_data.TopMarginFactor,
                m_data.PageWidth * m_data.RightMarginFactor,
                m_data.PageHeight * m_data.BottomMarginFactor);

            // Spacing is applied to the preview page twice, once with the flag true and once with
            // it false, using the same factors and page size.
            PrintRasterizedPaginator.SetImageSpacing(m_data.CurrentPage, 
                true, 
                m_data.ImageSpacingHeightFactor, 
                m_data.ImageSpacingWidthFactor, 
                new Size(m_data.PageWidth, m_data.PageHeight) );
            PrintRasterizedPaginator.SetImageSpacing(m_data.CurrentPage,
                false,
                m_data.ImageSpacingHeightFactor,
                m_data.ImageSpacingWidthFactor,
                new Size(m_data.PageWidth, m_data.PageHeight));
            // The size limits are read back from the paginator, which was just given the m_data
            // values above.
            PrintRasterizedPaginator.SetMaxImageSize(m_data.CurrentPage,
                m_paginator.ImageSizeWidthFactor,
                m_paginator.ImageSizeHeightFactor,
                new Size(m_data.PageWidth, m_data.PageHeight));
        }

        private void ImageButton_Click(Object sender, EventArgs e)
        {
            this.DialogResult = false;
        }

        private void ButtonLeftReset_Click(Object sender, EventArgs e)
        {
            m_data.LeftMargin = PrintingPageData.DefaultMargin;
        }

        private void ButtonRightReset_Click(Object sender, EventArgs e)
        {
            m_data.RightMargin = PrintingPageData.DefaultMargin;
        }

        private void ButtonTopReset_Click(Object sender, EventArgs e)
        {
            m_data.TopMargin = PrintingPageData.DefaultMargin;
        }

        private void ButtonBottomReset_Click(Object sender, EventArgs e)
        {
            m_data.BottomMargin = PrintingPageData.DefaultMargin;
        }

        private void ImageSpacingReset_Click(Object sender, EventArgs e)
        {
            m_data.ImageSpacing = PrintingPageData.DefaultMargin;
        }

        private void imageSizeWidthButton_Click(Object sender, EventArgs e)
        {
            m_data.ImageSizeWidth = m_data.ImagesWidthDefault;
        }

        private void imageSizeHeightButton_Click(Object sender, EventArgs e)
        {
            m_data.ImageSizeHeight = m_data.ImageHeightDefault;
        }

        /// <summary>
        /// Image loading is re-enabled here because the caller prints with this paginator after the
        /// dialog closes with true.
        /// </summary>
        private void PrintButton_Click(Object sender, EventArgs e)
        {
            m_paginator.NoImageLoading = false;
            this.DialogResult = true;
        }
        private void HelpButton_Click(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainWindow.Instance.ShowHelp(Photooptimizer.classes.Globals.HelpIDPrintDialog);
        }

        private void AbortButton_Click(Object sender, EventArgs e)
        {
            this.DialogResult = false;
        }
        private void PrevMouseButtonDown(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Going back stops at page 0.
            if (m_data.CurrentPageIndex > 0)
            {
                m_data.CurrentPageIndex = m_data.CurrentPageIndex - 1;
            }
        }

        private void NextMouseButtonDown(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Going forward stops at MaxPages - 1, so with MaxPages 0 or 1 the index never
            // advances.
            if (m_data.CurrentPageIndex < m_data.MaxPages - 1)
            {
                m_data.CurrentPageIndex = m_data.CurrentPageIndex + 1;
            }
        }
    }
}

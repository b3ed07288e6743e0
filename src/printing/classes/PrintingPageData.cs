/*
 * Holds the print-layout settings in centimetres or inches, chosen by whether the current region
 * is metric. These cover margins, image spacing, image size, pictures per page and the page
 * counter, each reported through PropertyChanged. Every margin or layout change runs
 * updateMaxImageSizes, which clips the stored image size and spacing to new limits derived from
 * paper size, margins and grid. The *Factor properties turn those settings into fractions of the
 * paper size. Spacing and image size are mutually exclusive: IsImageSizeEnabled is the inverse of
 * IsImageSpacingEnabled.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Peru;
using Photooptimizer.Interop.classes;
using System.Windows.Documents;
using System.Globalization;
using Ash_Lang2.Interop;
using MsgBox = System.Windows.MessageBox;
using Uri = Peru.Uri;

namespace Photooptimizer.printing.classes
{
	internal class PrintingPageData : INotifyPropertyChanged
	{
        private double m_fLeftMargin;
        private double m_fTopMargin;
        private double m_fRightMargin;
        private double m_fBottomMargin;

        private double m_fImageSpacing;

        private UserControl m_currentPage;
        private int m_nCurrentPageIndex;
        private int m_nMaxPages;

        private Uri[] m_aUris;

        private PicturesPerPage m_picturesPerPageSelection;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The selectable layouts, in order of 1, 2, 4, 8 and 16 pictures. The first entry becomes
        /// the default selection.
        /// </summary>
        private List<PicturesPerPage> m_picturesPerPage = new List<PicturesPerPage>();

        public PrintingPageData()
        {
            m_picturesPerPage.Add(new PicturesPerPage(1, 1, 1));
            m_picturesPerPage.Add(new PicturesPerPage(2, 2, 1));
            m_picturesPerPage.Add(new PicturesPerPage(4, 2, 2));
            m_picturesPerPage.Add(new PicturesPerPage(8, 4, 2));
            m_picturesPerPage.Add(new PicturesPerPage(16, 4, 4));

            // The on-screen page aspect comes from Paper_A4 or Paper_Letter, not from getPaper.
            if (RegionInfo.CurrentRegion.IsMetric == true)
                this.m_fPageAspect = (PrintingPageData.Paper_A4.Width / PrintingPageData.Paper_A4.Height);
            else
                this.m_fPageAspect = (PrintingPageData.Paper_Letter.Width / PrintingPageData.Paper_Letter.Height);

            // Runs before the margins are set, so updateMaxImageSizes here still sees zero
            // margins. The defaults below are then written to the fields directly, skipping
            // clipping and notifications.
            this.PicturesPerPage = m_picturesPerPage[0];

            m_fLeftMargin =		PrintingPageData.DefaultMargin;
            m_fTopMargin =		PrintingPageData.DefaultMargin;
            m_fRightMargin =	PrintingPageData.DefaultMargin;
            m_fBottomMargin =	PrintingPageData.DefaultMargin;

            m_fImageSpacing =	PrintingPageData.DefaultMargin;

            this.IsImageSpacingEnabled = false;

            // These are set after the default margins, so the maximum already leaves room for
            // them. For example, A4 with 2 cm margins and one picture gives 21 − 2 − 2 = 17 cm
            // wide and 29.7 − 4 = 25.7 cm high.
            m_fImageSizeWidth =		this.ImageSizeWidthMaximum;
            m_fImageSizeHeight =	this.ImageSizeHeightMaximum;

            // The object ends construction in spacing mode, which makes IsImageSizeEnabled false.
            this.IsImageSpacingEnabled = true;
        }

        /// <summary>
        /// 2 cm on metric regions and 0.8 inch elsewhere. It is the starting value for all four
        /// margins and for the image spacing.
        /// </summary>
        public static double DefaultMargin
        {
            get { 
                if (RegionInfo.CurrentRegion.IsMetric == true)
                    return 2;
                else
                    return 0.8;
            }
        }

        public double MarginDefault
        {
            get
            {
                return PrintingPageData.DefaultMargin;
            }
        }

        public double ImagesWidthDefault
        {
            get
            {
                return this.ImageSizeWidthMaximum;
            }
        }

        public double ImageHeightDefault
        {
            get
            {
                return this.ImageSizeHeightMaximum;
            }
        }

        /// <summary>
        /// Write-only. The preview page height is 80% of the window height, and the width follows
        /// from the page aspect. For example, a 1000-high window with A4 gives 800 × about 566.
        /// </summary>
        public Size WindowSize 
        { 
            set 
            {
                m_fPageHeight = value.Height * 0.8;
                m_fPageWidth = m_fPageHeight * m_fPageAspect;

                this.notifyPropertyChanged("PageWidth");
                this.notifyPropertyChanged("PageHeight");
            }
        }

        /// <summary>
        /// Eight default margins: 16 cm on metric regions, 6.4 inches elsewhere.
        /// </summary>
        public double MaxSliderValue
        {
            get
            {
                return PrintingPageData.DefaultMargin *8;
            }
        }

        public double PageWidth
        {
            get
            {
                return this.m_fPageWidth;
            }
        }

        public double PageHeight
        {
            get
            {
                return this.m_fPageHeight;
            }
        }

        public Uri[] Uris
        {
            get
            {
                return this.m_aUris;
            }
            set
            {
                this.m_aUris = value;
                this.notifyPropertyChanged("Uris");
                this.notifyPropertyChanged("PageInfoText");
            }
        }

        public PicturesPerPage PicturesPerPage
        {
            get
            {
                return this.m_picturesPerPageSelection;
            }
            set
            {
                this.m_picturesPerPageSelection = value;
                this.notifyPropertyChanged("PicturesPerPage");
                // A new grid changes the per-row and per-column size limits, so the stored size
                // and spacing are clipped again.
                this.updateMaxImageSizes();
            }
        }

        public List<PicturesPerPage> PicturesPerPageCombo
        {
            get
            {
                return this.m_picturesPerPage;
            }
        }

        /// <summary>
        /// A4 in millimetres, Letter (8.5 x 11 inches) in tenths of an inch, so ten units of the
        /// paper make one unit of the settings (cm or inch).
        /// </summary>
        private Size getPaper()
        {
            if (RegionInfo.CurrentRegion.IsMetric == true)
                return PrintingPageData.Paper_A4;
            else
                return new Size(85.0, 110.0);
        }

        /// <summary>
        /// Also the upper bound clipMargin puts on every margin. For example, 8 pictures with 4
        /// columns and 2 rows give 20 / 4 = 5 cm, or 8 / 4 = 2 inches.
        /// </summary>
        public double ImageSpacerMaximum
        {
            get
            {
                //Settings depend on wether the current Region Info is set to Metric
                //if yes ImageSpacer is set in centimeters, otherwise in Inches
                if (RegionInfo.CurrentRegion.IsMetric == true)
                    return 20.0 / Math.Max((double)this.PicturesPerPage.ColCount, (double)this.PicturesPerPage.RowCount);
                else
                    return 8.0 / Math.Max((double)this.PicturesPerPage.ColCount, (double)this.PicturesPerPage.RowCount);
            }
        }

        /// <summary>
        /// Clamps a margin or spacing value into the range 0 to ImageSpacerMaximum.
        /// </summary>
        private void clipMargin(ref double value)
        {
            //Make Sure the value is not less than 0 (not possible on a printer)
            if (value < 0)
                value = 0;
            else if (value > ImageSpacerMaximum)
                value = ImageSpacerMaximum;
        }

        /// <summary>
        /// Same clamp as clipMargin, but with a caller-supplied upper bound.
        /// </summary>
        private void clipMarginRange(ref double value, double max)
        {
            //Make Sure the value is not less than 0 (not possible on a printer)
            if (value < 0)
                value = 0;
            else if (value > max)
                value = max;
        }

        /// <summary>
        /// Centimetres on metric regions, the inch mark elsewhere.
        /// </summary>
        public string UnitString
        {
            get
            {
                if (RegionInfo.CurrentRegion.IsMetric == true)
                    return "cm";
                else
                    return "\"";
            }
        }

        public double ImageSpacingHeightFactor
        {
            get
            {
                if (this.IsImageSpacingEnabled)
                {
                    // Multiplying by 10 converts cm to mm (inches to tenths) before dividing by the
                    // paper size. For example, 2 cm on A4 gives 20 / 297, about 0.067 of the height.
                    return (this.ImageSpacing * 10) / this.getPaper().Height;
                }
                else
                    return 0;
            }
        }

        public double ImageSpacingWidthFactor
        {
            get
            {
                if (this.IsImageSpacingEnabled)
                {
                    // Same conversion as the height factor, against the paper width.
                    return (this.ImageSpacing * 10) / this.getPaper().Width;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// In size mode, the chosen image width is converted to a fraction of the paper width. In
        /// spacing mode, the width comes from the room left after margins and gaps. For example, on
        /// A4 with 2 cm margins, 2 columns and 2 cm spacing: (21 − 2 − 2 − 1·2) / 2 = 7.5 cm, and
        /// 75 / 210 ≈ 0.357.
        /// </summary>
        public double ImageSizeWidthFactor
        {
            get
            {
                if(this.IsImageSizeEnabled)
                    return ((this.ImageSizeWidth * 10 ) / this.getPaper().Width);
                else 
                {
                    if (this.PicturesPerPage.ColCount > 1)
                        //                                            page width without margins                       minus space between images    divided by number of images       times 10 and then division by page width
                        return (((this.getPaper().Width / 10) - this.LeftMargin - this.RightMargin - (this.PicturesPerPage.ColCount-1) * this.ImageSpacing)/this.PicturesPerPage.ColCount) * 10 / this.getPaper().Width;
                    else
                        return (this.getPaper().Width / 10 - this.LeftMargin - this.RightMargin) * 10 / this.getPaper().Width;
                }
            }
        }
        /// <summary>
        /// Mirrors ImageSizeWidthFactor for rows, using the top and bottom margins and the paper
        /// height.
        /// </summary>
        public double ImageSizeHeightFactor
        {
            get
            {
                if (this.IsImageSizeEnabled)
                    return (this.ImageSizeHeight * 10) / this.getPaper().Height;
                else 
                {
                    if (this.PicturesPerPage.RowCount > 1)
                        return (((this.getPaper().Height / 10) - this.TopMargin - this.BottomMargin - (this.PicturesPerPage.RowCount-1) * this.ImageSpacing) / this.PicturesPerPage.RowCount) * 10 / this.getPaper().Height;
                    else
                        return (this.getPaper().Height / 10 - this.TopMargin - this.BottomMargin) * 10 / this.getPaper().Height;
                }
            }
        }

        public double ImageSizeWidth
        {
            get
            {
                return m_fImageSizeWidth;


            }
            // The value is clipped to 0 through ImageSizeWidthMaximum before listeners are told.
            set
            {
                m_fImageSizeWidth = value;
                this.clipMarginRange(ref m_fImageSizeWidth, this.ImageSizeWidthMaximum);
                this.notifyPropertyChanged("ImageSizeWidth");
            }
        }

        /// <summary>
        /// For example, A4 with 2 cm top and bottom margins and 2 rows gives (29.7 − 4) / 2 = 12.85
        /// cm.
        /// </summary>
        public double ImageSizeHeightMaximum
        {
            get
            {
                //                   page height without margins   divided by number of rows
                return ((this.getPaper().Height / 10.0) - this.TopMargin - this.BottomMargin) / this.PicturesPerPage.RowCount;
            }
        }

        public double ImageSizeWidthMaximum
        {
            get
            {
                //                  page width without margins   divided by number of columns
                return ((this.getPaper().Width / 10.0) - this.LeftMargin - this.RightMargin) / this.PicturesPerPage.ColCount;
            }
        }

        /// <summary>
        /// Re-clips the stored width, height and spacing to the current limits. It then notifies
        /// every name whose value may have moved, so bound sliders pick up both the new bounds and
        /// any clamped values.
        /// </summary>
        private void updateMaxImageSizes()
        {
            this.clipMarginRange(ref m_fImageSizeWidth, this.ImageSizeWidthMaximum);
            this.clipMarginRange(ref m_fImageSizeHeight, this.ImageSizeHeightMaximum);
            this.clipMargin(ref m_fImageSpacing);
             this.notifyPropertyChanged("ImageSizeWidth");
            this.notifyPropertyChanged("ImageSizeHeight");
            this.notifyPropertyChanged("ImageSizeWidthMaximum");
            this.notifyPropertyChanged("ImageSizeHeightMaximum");
            this.notifyPropertyChanged("ImageSpacerMaximum");
            this.notifyPropertyChanged("ImageSpacing");
        }

        public double ImageSizeHeight
        {
            get
            {
                return m_fImageSizeHeight;
            }
            // The value is clipped to 0 through ImageSizeHeightMaximum before listeners are told.
            set
            {
                m_fImageSizeHeight = value;
                this.clipMarginRange(ref m_fImageSizeHeight, this.ImageSizeHeightMaximum);
                this.notifyPropertyChanged("ImageSizeHeight");
            }
        }

        public double ImageSpacing
        {
            get
            {
                return m_fImageSpacing;
            }
            set
            {
                // The value is clipped to 0 through ImageSpacerMaximum, the same bound used for
                // margins.
                m_fImageSpacing = value;
                this.clipMargin(ref m_fImageSpacing);
                this.notifyPropertyChanged("ImageSpacing");
            }
        }

        public bool ShowGridLines
        {
            get
            {
                return m_bShowGridLines;
            }
            set
            {
                m_bShowGridLines = value;
                this.notifyPropertyChanged("ShowGridLines");
            }
        }

        /// <summary>
        /// Like the other margin factors, converts the setting into paper units and divides by the
        /// matching paper side. For example, a 0.8 inch left margin on the non-metric paper gives 8
        /// / 85 ≈ 0.094.
        /// </summary>
        public double TopMarginFactor
        {
            get
            {
                return (this.TopMargin * 10) / this.getPaper().Height;
            }
        }

        public double BottomMarginFactor
        {
            get
            {
                return (this.BottomMargin * 10) / this.getPaper().Height;
            }
        }

        public double LeftMarginFactor
        {
            get
            {
                return (this.LeftMargin * 10) / this.getPaper().Width;
            }
        }

        public double RightMarginFactor
        {
            get
            {
                return (this.RightMargin * 10) / this.getPaper().Width;
            }
        }



        public double LeftMargin
        {
            get
            {
                return m_fLeftMargin;
            }
            set
            {
                // Each margin setter clips to 0 through ImageSpacerMaximum, then shrinks the
                // image-size limits, because a wider margin leaves less room for images.
                m_fLeftMargin = value;
                this.clipMargin(ref m_fLeftMargin);
                this.notifyPropertyChanged("LeftMargin");
                this.updateMaxImageSizes();
            }
        }

        public double TopMargin
        {
            get
            {
                return m_fTopMargin;
            }
            set
            {
                m_fTopMargin = value;
                this.clipMargin(ref m_fTopMargin);
                this.notifyPropertyChanged("TopMargin");
                this.updateMaxImageSizes();
            }
        }

        public double RightMargin
        {
            get
            {
                return m_fRightMargin;
            }
            set
            {
                m_fRightMargin = value;
                this.clipMargin(ref m_fRightMargin);
                this.notifyPropertyChanged("RightMargin");
                this.updateMaxImageSizes();
            }
        }

        public double BottomMargin
        {
            get
            {
                return m_fBottomMargin;
            }
            set
            {
                m_fBottomMargin = value;
                this.clipMargin(ref m_fBottomMargin);
                this.notifyPropertyChanged("BottomMargin");
                this.updateMaxImageSizes();
            }
        }

        /// <summary>
        /// Millimetres. Within this class, Paper_Letter only sets the page aspect, while getPaper
        /// supplies its own size for non-metric layout math.
        /// </summary>
        public static readonly Size Paper_A4 = new Size (210.0, 297.0);
        public static readonly Size Paper_Letter = new Size(216, 279);


        
        private double m_fPageAspect;
        private double m_fPageWidth;
        private double m_fPageHeight;
        private bool m_bShowGridLines;

        private double m_fImageSizeWidth;
        private double m_fImageSizeHeight;

        private bool m_bIsImageSpacingEnabled;
        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        private void notifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        public int CurrentPageIndex 
        { 
            // Synchronized locks on this instance. The index is zero-based, and PageInfoText shows
            // it plus one.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get 
            {
                return m_nCurrentPageIndex;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set 
            {
                m_nCurrentPageIndex = value;
                notifyPropertyChanged("CurrentPageIndex");
                notifyPropertyChanged("PageInfoText");
            }
        }
        public string PageInfoText 
        {
            get 
            {
                // The `%current%` and `%maximum%` placeholders in the returned text are replaced
                // with CurrentPageIndex + 1 and MaxPages.
                return Lang._("Photooptimizer.printing.classes.PrintingPageData.PageOf", "Page %current% of %maximum%").Replace("%current%", (this.CurrentPageIndex + 1).ToString()).Replace("%maximum%", this.MaxPages.ToString());
            }
        }

        public UserControl CurrentPage 
        { 
            [MethodImpl(MethodImplOptions.Synchronized)]
            get 
            { 
                return m_currentPage;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set 
            {
                m_currentPage = value;
                notifyPropertyChanged("CurrentPage");
                notifyPropertyChanged("PageInfoText");
            }
        }

        public int MaxPages 
        {
            get 
            {
                return m_nMaxPages;
            }
            set 
            {
                m_nMaxPages = value;
                notifyPropertyChanged("MaxPages");
                notifyPropertyChanged("PageInfoText");
            }
        }

        /// <summary>
        /// Read-only inverse of IsImageSpacingEnabled. It has no setter of its own, so the spacing
        /// setter raises change notices for both names.
        /// </summary>
        public bool IsImageSizeEnabled
        {
            get
            {
                return !m_bIsImageSpacingEnabled;
            }
        }

        public bool IsImageSpacingEnabled
        {
            get
            {               
                return m_bIsImageSpacingEnabled;
            }
            set
            {
                m_bIsImageSpacingEnabled = value;
                notifyPropertyChanged("IsImageSpacingEnabled");
                notifyPropertyChanged("IsImageSizeEnabled");
            }
        }
	}
}

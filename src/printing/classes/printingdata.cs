using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using Common;

namespace Photooptimizer.printing.classes
{
    /// <summary>
    /// One pictures-per-page choice: total Count laid out as RowCount rows by ColCount columns.
    /// </summary>
    class PicturesPerPage
    {
        public PicturesPerPage(int count, int row, int col)
        {
            Count = count;
            RowCount = row;
            ColCount = col;
        }

        public int Count
        {
            get;
            set;
        }

        public int RowCount
        {
            get;
            set;
        }

        public int ColCount
        {
            get;
            set;
        }

        public override string ToString()
        {
            return Count.ToString();
        }
    }

    

    class PrintingPageData : NotifyPropertyChanger
    {
       static ObservableCollection<PicturesPerPage> m_picsPerPage;

        /// <summary>
        /// The entries are shared by all instances. Each satisfies rows times columns equals Count
        /// (for example 12 = 4 by 3), and the first entry is the default.
        /// </summary>
        static PrintingPageData()
        {
            m_picsPerPage = new ObservableCollection<PicturesPerPage>();
            m_picsPerPage.Add(new PicturesPerPage(1, 1, 1));
            m_picsPerPage.Add(new PicturesPerPage(2, 1, 2));
            m_picsPerPage.Add(new PicturesPerPage(3, 3, 1));
            m_picsPerPage.Add(new PicturesPerPage(4, 2, 2));
            m_picsPerPage.Add(new PicturesPerPage(6, 3, 2));
            m_picsPerPage.Add(new PicturesPerPage(8, 4, 2));
            m_picsPerPage.Add(new PicturesPerPage(9, 3, 3));
            m_picsPerPage.Add(new PicturesPerPage(10, 5, 2));
            m_picsPerPage.Add(new PicturesPerPage(12, 4, 3));
            m_picsPerPage.Add(new PicturesPerPage(15, 5, 3));
            m_picsPerPage.Add(new PicturesPerPage(16, 4, 4));
            m_picsPerPage.Add(new PicturesPerPage(20, 5, 4));
            m_picsPerPage.Add(new PicturesPerPage(25, 5, 5));
        }

        public ObservableCollection<PicturesPerPage> PicturesPerPageCombo
        {
            get { return m_picsPerPage; }
        }

        /// <summary>
        /// Initialised from the static list, which the static constructor fills before any instance
        /// exists.
        /// </summary>
        PicturesPerPage m_picsPerPageCurrent = m_picsPerPage[0];

        public PicturesPerPage PicturesPerPage
        {
            get { return m_picsPerPageCurrent; }
            set
            {
                // Compared by reference, so only entries from PicturesPerPageCombo match.
                if ((object)m_picsPerPageCurrent == value)
                    return;
                m_picsPerPageCurrent = value;
                NotifyPropertyChanged(nameof(PicturesPerPage));
            }
        }
        /// <summary>
        /// Static and settable, so changing it affects every instance and all the reset handlers.
        /// </summary>
        static double defaultMargin = 0.05d;

        public static double DefaultMargin
        {
            get { return PrintingPageData.defaultMargin; }
            set { PrintingPageData.defaultMargin = value; }
        }
        

        int m_currentPageNr;

        public int CurrentPageIndex
        {
            get { return m_currentPageNr; }
            set
            {
                if (m_currentPageNr == value)
                    return;
                m_currentPageNr = value;
                NotifyPropertyChanged(nameof(CurrentPageIndex));
            }
        }

        /// <summary>
        /// Only MaxPages raises a change for Page; a change of CurrentPageIndex alone does not
        /// refresh this text.
        /// </summary>
        public String Page
        {
            get { return (CurrentPageIndex + 1) + " / " + MaxPages; }
        }

        int m_maxPages;
        public int MaxPages
        {
            get { return m_maxPages; }
            set
            {
                if (m_maxPages == value)
                    return;
                m_maxPages = value;
                NotifyPropertyChanged(nameof(MaxPages));
                NotifyPropertyChanged(nameof(Page));
            }
        }

        double m_leftMargin;
        public double LeftMargin
        {
            get { return m_leftMargin; }
            set
            {
                if (m_leftMargin == value)
                    return;
                m_leftMargin = value;
                NotifyPropertyChanged(nameof(LeftMargin));
                NotifyPropertyChanged(nameof(LeftMarginFactor));
            }
        }

        Size m_pageSize;

        public Size PageSize
        {
            get { return m_pageSize; }
            set
            {
                if (m_pageSize.Equals(value))
                    return;
                m_pageSize = value;
                NotifyPropertyChanged(nameof(PageSize));
                NotifyPropertyChanged(nameof(PageHeight));
                NotifyPropertyChanged(nameof(PageWidth));
            }
        }
        
        /// <summary>
        /// Preview page size is 80% of the derived page size, which leaves room around the page in
        /// the preview.
        /// </summary>
        public Double PageWidth
        {
            get { return m_pageSize.Width * ratioFactor; }
        }

        public Double PageHeight
        {
            get { return m_pageSize.Height * ratioFactor; }
        }

        /// <summary>
        /// Margins are stored in the same units as PageSize, and the factor is their fraction of
        /// the page. While PageSize is zero this yields infinity or NaN.
        /// </summary>
        public double LeftMarginFactor
        {
            get { return m_leftMargin / PageSize.Width; }
        }

        double m_topMargin;
        public double TopMargin
        {
            get { return m_topMargin; }
            set
            {
                if (m_topMargin == value)
                    return;
                m_topMargin = value;
                NotifyPropertyChanged(nameof(TopMargin));
                NotifyPropertyChanged(nameof(TopMarginFactor));
            }
        }
        public double TopMarginFactor
        {
            get { return m_topMargin / PageSize.Height; }
        }

        double m_rightMargin;
        public double RightMargin
        {
            get { return m_rightMargin; }
            set
            {
                if (m_rightMargin == value)
                    return;
                m_rightMargin = value;
                NotifyPropertyChanged(nameof(RightMargin));
                NotifyPropertyChanged(nameof(RightMarginFactor));
            }
        }

        
        public double RightMarginFactor
        {
            get { return m_rightMargin / PageSize.Width; }
        }

        double m_bottomMargin;
        public double BottomMargin
        {
            get { return m_bottomMargin; }
            set
            {
                if (m_bottomMargin == value)
                    return;
                m_bottomMargin = value;
                NotifyPropertyChanged(nameof(BottomMargin));
                NotifyPropertyChanged(nameof(BottomMarginFactor));
            }
        }

        
        public double BottomMarginFactor
        {
            get { return m_bottomMargin / PageSize.Height; }
        }

        Size m_windowSize;
        double ratioFactor = 0.80d;

        public Size WindowSize
        {
            get { return m_windowSize; }
            set
            {
                if (m_windowSize.Equals(value))
                    return;
                m_windowSize = value;
                refreshPageSize();
                NotifyPropertyChanged(nameof(WindowSize));
            }
        }
        /// <summary>
        /// Height is width times 2/sqrt(2), that is width times sqrt(2), the ISO A-series portrait
        /// ratio; for example, 500 wide gives about 707 high. Only the window width is used.
        /// </summary>
        void refreshPageSize()
        {
            PageSize = new Size(m_windowSize.Width, m_windowSize.Width * 2d / 1.41421d);
        }

        double m_imageSpacing;
        Boolean m_disableImageSpacing;

        public Boolean DisableImageSpacing
        {
            get { return m_disableImageSpacing; }
            set
            {
                if (m_disableImageSpacing == value)
                    return;
                m_disableImageSpacing = value;
                NotifyPropertyChanged(nameof(DisableImageSpacing));
            }
        }
        public double ImageSpacing
        {
            get { return m_imageSpacing; }
            set
            {
                if (m_imageSpacing == value)
                    return;
                m_imageSpacing = value;
                NotifyPropertyChanged(nameof(ImageSpacing));
                // Only the width factor is notified, but the height factor changes too;
                // updateMargins reads both directly.
                NotifyPropertyChanged(nameof(ImageSpacingWidthFactor));
            }
        }

        public double ImageSpacingWidthFactor
        {
            get { return m_imageSpacing / (this.PageSize.Width); }
        }
        
        
        public double ImageSpacingHeightFactor
        {
            get { return m_imageSpacing / (this.PageSize.Height); }
        }

        double m_imageSizeHeight;
        public double ImageSizeHeight
        {
            get { return m_imageSizeHeight; }
            set
            {
                if (m_imageSizeHeight == value)
                    return;
                m_imageSizeHeight = value;
                NotifyPropertyChanged(nameof(ImageSizeHeight));
                NotifyPropertyChanged(nameof(ImageSizeHeightFactor));
            }
        }

        public double ImageSizeHeightFactor
        {
            get { return m_imageSizeHeight / this.PageSize.Height; }
        }

        double m_imageSizeWidth;
        public double ImageSizeWidth
        {
            get { return m_imageSizeWidth; }
            set
            {
                if (m_imageSizeWidth == value)
                    return;
                m_imageSizeWidth = value;
                NotifyPropertyChanged(nameof(ImageSizeWidth));
                NotifyPropertyChanged(nameof(ImageSizeWidthFactor));
            }
        }

        public double ImageSizeWidthFactor
        {
            get { return m_imageSizeWidth / this.PageSize.Width; }
        }

        Boolean m_showGridLines;

        public Boolean ShowGridLines
        {
            get { return m_showGridLines; }
            set
            {
                if (m_showGridLines == value)
                    return;
                m_showGridLines = value;
                NotifyPropertyChanged(nameof(ShowGridLines));
            }
        }

        Boolean m_imageSpacingEnabled;

        public Boolean IsImageSpacingEnabled
        {
            get { return m_imageSpacingEnabled; }
            set
            {
                if (m_imageSpacingEnabled == value)
                    return;
                m_imageSpacingEnabled = value;
                NotifyPropertyChanged(nameof(IsImageSpacingEnabled));
            }
        }

        UserControl m_currentPage;

        public UserControl CurrentPage
        {
            get { return m_currentPage; }
            set
            {
                if ((Object)m_currentPage == value)
                    return;
                m_currentPage = value;
                NotifyPropertyChanged(nameof(CurrentPage));
            }
        }
        
    }
}

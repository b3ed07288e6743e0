/*
 * Splits a list of image URIs into printable pages, with a fixed number of pictures on each page.
 * GetPage picks a layout control by picture count, loads thumbnails into its `image0`, `image1` …
 * fields through reflection, and sizes its margins, spacers and images from factors of the page
 * size. It then measures and arranges the control to the page size before wrapping it in a
 * DocumentPage. PageSize and PicturesPerPage must be set first: with zero pictures per page
 * PageCount is 0 and GetPage returns null. PageCount also reads Uris, so Uris must not be null
 * when it is read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Photooptimizer.Interop.classes;
using Peru; 
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Uri = Peru.Uri;

namespace Photooptimizer.printing.classes
{	
	/// <summary>
	/// The *Factor properties hold fractions of the page size. For example, a top margin factor of
	/// 0.05 on a 1000-unit-high page gives a 50-unit margin.
	/// </summary>
	public class PrintRasterizedPaginator : DocumentPaginator
	{
        private Size m_pageSize;
        private int m_picturesPerPage;
        private int m_PicturesPerColumn;

        /// <summary>
        /// Raised at the start of each GetPage call, with the requested page number and the current
        /// PageCount.
        /// </summary>
        public delegate void PrintStatusEventHandler(object sender, int currentPage, int maxPages);
        public event PrintStatusEventHandler Status;

        public PrintRasterizedPaginator(Uri[] uris) 
        {
            Uris = uris;
            ShowGridLines = false;
            NoImageLoading = false;
        }

        public Thickness MarginFactors { get; set; }
        public double VImageSpacingFactor { get; set; }
        public double HImageSpacingFactor { get; set; }
        public double ImageSizeWidthFactor { get; set; }
        public double ImageSizeHeightFactor { get; set; }
        public Uri[] Uris { get; set; }
        public bool ShowGridLines { get; set; }
        public int PicturesPerColumn 
        {
            get { return m_PicturesPerColumn;  }
            set { m_PicturesPerColumn = value; }
        }
        public int PicturesPerPage 
        { 
            // Synchronized locks on this instance for each get and set.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get 
            {
                return m_picturesPerPage;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set 
            {
                m_picturesPerPage = value;		
                // Tells listeners that every page from 0 on may have changed, because the picture
                // count decides how the URIs are spread over pages.
                OnPagesChanged(new PagesChangedEventArgs(0, PageCount));
            }
        }

        /// <summary>
        /// Fills the layout's image fields in order, starting at URI pageNumber × PicturesPerPage.
        /// For example, page 2 with 4 per page starts at Uris[8]. It stops early when the next
        /// `imageN` field is missing or the URIs run out, so the last page can hold fewer pictures.
        /// </summary>
        public void SetImagesForPage(UserControl visual, int pageNumber, bool portrait, bool async)
        {
            int nImages = pageNumber * this.PicturesPerPage;
            for(int n = 0; n < this.PicturesPerPage; n++) 
            {
                FieldInfo fieldInfo;

                fieldInfo = visual.GetType().GetField("image" + n.ToString(), BindingFlags.Instance | BindingFlags.NonPublic);
                if (fieldInfo == null)
                    return;

                Image image = (Image)fieldInfo.GetValue(visual);

                GC.Collect();
                GC.WaitForPendingFinalizers();

                if(async)
                {
                    int nErrorCode = 0;
                    BitmapSource thumb = PoApp.Instance.LoadThumbnail(Uris[nImages], 384, ref nErrorCode);
                    visual.Dispatcher.BeginInvoke(new Action(() =>
                       {
                           // The thumbnail is turned 90 degrees when its shape differs from the
                           // layout's orientation: a tall image on a landscape layout, or a wide
                           // one on a portrait layout. Square images are never turned.
                           if (((thumb.Width < thumb.Height) && !portrait) || ((thumb.Width > thumb.Height) && portrait))
                               image.LayoutTransform = new RotateTransform(90);
                           // Both the rotation and the source are set inside the dispatcher
                           // callback, so the image control is only touched on its own thread.
                           image.Source = thumb;
                       }));

                    
                }
                else
                {
                    // The thumbnail size asked for is the larger of column width and row height.
                    // For example, a 800×1000 page with 8 pictures and PicturesPerColumn 4 gives
                    // max(800/4, 1000/(8/4)) = max(200, 500) = 500.
                    int maxDim = (int)Math.Max(m_pageSize.Width / m_PicturesPerColumn, m_pageSize.Height / (m_picturesPerPage / m_PicturesPerColumn));
                    int nErrorCode = -1;
                    BitmapSource thumb = PoApp.Instance.LoadThumbnail(Uris[nImages], maxDim, ref nErrorCode);

                    if (((thumb.Width < thumb.Height) && !portrait) || ((thumb.Width > thumb.Height) && portrait))
                        image.LayoutTransform = new RotateTransform(90);
                    image.Source = thumb;
                }
                nImages++;
                //If we reach the end of our Uri array we're done
                if (nImages >= Uris.Length)
                    break;
            }
        }

        /// <summary>
        /// 1, 4 and 16 pictures per page lay out in portrait, 2 and 8 in landscape. Any other count
        /// is reported as landscape.
        /// </summary>
        public bool IsPortrait
        {
            get
            {
                switch (this.PicturesPerPage)
                {
                    case 1: return true;
                    case 2: return false;
                    case 4: return true;
                    case 8: return false;
                    case 16: return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds a new control for each call, so every page is laid out from scratch. Any count
        /// without a layout yields null.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            if (Status != null)
                Status(this, pageNumber, PageCount);

            UserControl visual = null;
            bool isPortrait = IsPortrait;

            switch(this.PicturesPerPage) 
            {
                case 1:
                    visual = new Image1();
                    break;
                case 2:
                    visual = new Image2();
                    break;
                case 4:
                    visual = new Image4();
                    break;
                case 8:
                    visual = new Image8();
                    break;
                case 16:
                    visual = new Image16();
                    break;
                default:
                    return null;
            }

            //This is a debug function to measure how fast the layout itself is
            if(!NoImageLoading)
                SetImagesForPage(visual, pageNumber, isPortrait, false);

            
            // When the page is wider than it is tall, the control is turned by -90 degrees. Each
            // margin is then taken from the neighbouring side's factor and scaled by the other
            // page dimension, so the margins land on the intended paper edges after the turn.
            if(m_pageSize.Width > m_pageSize.Height)
            {
                visual.LayoutTransform = new RotateTransform(-90);
                
                visual.Margin = new Thickness(    MarginFactors.Top    * m_pageSize.Width, 
                                                  MarginFactors.Right  * m_pageSize.Height, 
                                                  MarginFactors.Bottom * m_pageSize.Width, 
                                                  MarginFactors.Left   * m_pageSize.Height);

                // The horizontal and vertical spacing factors are passed in swapped order compared
                // with the portrait branch below, for the same reason.
                SetImageSpacing(visual,false, VImageSpacingFactor, HImageSpacingFactor, m_pageSize);
                SetImageSpacing(visual,true, VImageSpacingFactor, HImageSpacingFactor, m_pageSize);
            }
            else
            {
                visual.Margin = new Thickness(MarginFactors.Left * m_pageSize.Width,
                                                          MarginFactors.Top * m_pageSize.Height,
                                                          MarginFactors.Right * m_pageSize.Width,
                                                          MarginFactors.Bottom * m_pageSize.Height);

                SetImageSpacing(visual, false, HImageSpacingFactor, VImageSpacingFactor, m_pageSize);
                SetImageSpacing(visual, true, HImageSpacingFactor, VImageSpacingFactor, m_pageSize);
            }

            SetShowGridLines(visual, ShowGridLines);
            SetMaxImageSize(visual, ImageSizeWidthFactor, ImageSizeHeightFactor, m_pageSize);

            // Measure and Arrange must run before the DocumentPage is created, so the visual
            // already has its final layout when it is printed.
            visual.Measure(m_pageSize);
            visual.Arrange(new Rect(0, 0, m_pageSize.Width, m_pageSize.Height));

            DocumentPage page = new DocumentPage(visual);



            return page;
        }


        /// <summary>
        /// Hidden, unlike Collapsed in WPF, keeps the grid lines' space in the layout, so turning
        /// them on or off does not shift the images. Controls without a `gridLines` field are left
        /// unchanged.
        /// </summary>
        public static void SetShowGridLines(UserControl visual, bool visible)
        {
            FieldInfo fieldInfo;
            fieldInfo = visual.GetType().GetField("gridLines", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fieldInfo != null)
            {
                ContentControl gridLines = (ContentControl)fieldInfo.GetValue(visual);
                if (visible)
                    gridLines.Visibility = Visibility.Visible;
                else
                    gridLines.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Factors below 0.01 leave all images at the size the layout gives them. Otherwise each
        /// `imageN` field gets an explicit size, until the first missing index.
        /// </summary>
        public static void SetMaxImageSize(UserControl visual, double fWidthFactor, double fHeightFactor, Size pageSize)
        {
            if (fWidthFactor < 0.01 || fHeightFactor < 0.01)
                return;

            FieldInfo fieldInfo;
            int nImages = 0; 
            while(true) 
            {
                fieldInfo = visual.GetType().GetField("image" + nImages.ToString(), BindingFlags.Instance | BindingFlags.NonPublic);

                if (fieldInfo == null)
                    break;

                Image image = (Image)fieldInfo.GetValue(visual);
                // An image turned by a non-zero angle gets width and height swapped, because its
                // layout transform turns the box again. For example, with a width factor of 0.4 on
                // an 800-wide page, a turned image gets Height 320 instead of Width 320.
                if(image.LayoutTransform is RotateTransform)
                {
                    if (!((RotateTransform)image.LayoutTransform).Angle.Equals(0))
                    {
                        image.Height = fWidthFactor * pageSize.Width;
                        image.Width = fHeightFactor * pageSize.Height;
                        nImages++;
                        continue;
                    }
                }
                
                image.Width = fWidthFactor * pageSize.Width;
                image.Height = fHeightFactor * pageSize.Height;
                nImages++;
            }
        }

        /// <summary>
        /// With `horizontal` true, the heights of the `hspacer` fields are set from hSpacingFactor
        /// × page height. Otherwise the widths of the `vspacer` fields are set from vSpacingFactor
        /// × page width. Numbering starts at 0 and stops at the first missing index.
        /// </summary>
        public static void SetImageSpacing(UserControl visual, bool horizontal, double hSpacingFactor, double vSpacingFactor, Size pageSize) 
        {
            String baseName;
            if (horizontal) baseName = "hspacer";
            else baseName = "vspacer";

            FieldInfo fieldInfo;
            int nSpacers = 0;
            while(true)
            {
                fieldInfo = visual.GetType().GetField(baseName + nSpacers.ToString(), BindingFlags.Instance | BindingFlags.NonPublic);
                if (fieldInfo == null)
                    break;

                ContentControl spacer = (ContentControl)fieldInfo.GetValue(visual);
                if(horizontal)
                    spacer.Height = hSpacingFactor * pageSize.Height;
                else
                    spacer.Width = vSpacingFactor * pageSize.Width;
                nSpacers++;
            }
        }



        #region DocumentPage members

        /// <summary>
        /// Always true, because the page count comes straight from the URI count and never changes
        /// during pagination.
        /// </summary>
        public override bool IsPageCountValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Rounds up so that a partly filled last page is counted. For example, 10 URIs at 4 per
        /// page give 10/4 + 1 = 3 pages, while 8 URIs give exactly 2.
        /// </summary>
        public override int PageCount
        {
            get
            {
                if (m_picturesPerPage == 0)
                    return 0;
                if(Uris.Length % m_picturesPerPage == 0)
                    return (Uris.Length / m_picturesPerPage);
                else 
                   return (Uris.Length / m_picturesPerPage) + 1;
            }
        }

        /// <summary>
        /// Also the size each page visual is measured and arranged to in GetPage.
        /// </summary>
        public override Size PageSize
        {
            get
            {
                return m_pageSize;
            }
            set
            {
                m_pageSize = value;
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }

        #endregion
        /// <summary>
        /// When true, GetPage builds pages without loading any images.
        /// </summary>
        public bool NoImageLoading { get; set; }
    }
}

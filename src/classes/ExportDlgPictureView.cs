/*
 * Shows an original image and its processed preview on a WPF canvas hosted in a ScrollViewer,
 * either alone or split by a draggable divider, with zooming and panning. Init must run first: it
 * stores the scroll viewer and zoom control and installs the scale transform that every zoom path
 * changes. setOriginalImageData sizes the canvas to the image in pixels, sets zoom ranges and
 * brush viewboxes, and setModifiedImage adds the preview and switches to a vertical split. The
 * divider position m_TileFactor (0..1) is shared by UpdateViewBoxes, OnRender and the mouse
 * handlers. The mouse handlers switch m_EditState between panning, dragging the divider and idle.
 */
namespace Photooptimizer.classes
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Ash_Lang2.Interop;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Ash_Lang2;
    using Common;
    using utils;

    public class ExportDlgPictureView : Canvas, IZoomControlListener, IInputEventListener
    {
        /// <summary>
        /// Receives the fit-based zoom range and the current zoom; every call goes through ?. so a
        /// null control is tolerated.
        /// </summary>
        private IZoomControl m_ZoomControl;
        /// <summary>
        /// Upper zoom limit; UpdateZoomRanges resets it to 20 and InitRange may change it through
        /// ref.
        /// </summary>
        private double m_MaxZoomFactor = 20.0;
        /// <summary>
        /// Brush for the unprocessed image; null means no image is loaded, and most handlers return
        /// early on that.
        /// </summary>
        private ImageBrush m_OriginalImageBrush;
        /// <summary>
        /// Brush for the processed image; setOriginalImageData and DisposeDstImageBrush(true) set
        /// it to null, and SetViewMode then allows only the original view.
        /// </summary>
        private ImageBrush m_DstImageBrush;
        /// <summary>
        /// Image size in pixels; the canvas Width and Height are set to it, so canvas coordinates
        /// are image pixels at every zoom level.
        /// </summary>
        private Size m_OriginalImageSize;
        /// <summary>
        /// Current zoom, kept between m_MinZoomFactor and m_MaxZoomFactor by HandleSetZoom.
        /// </summary>
        private double m_fZoom;
        /// <summary>
        /// Reciprocal of m_fZoom. Overlay sizes drawn in OnRender are multiplied by it so they keep
        /// a fixed on-screen size under the scale transform.
        /// </summary>
        private double m_f1Zoom;
        /// <summary>
        /// Direction of the last Ctrl+wheel zoom, -1 or 1; once it is nonzero, OnSizeChanged no
        /// longer refits the image.
        /// </summary>
        private Int32 m_nDelta;
        /// <summary>
        /// Set by SetZoomExternal; like m_nDelta, it stops OnSizeChanged from refitting after the
        /// user has zoomed.
        /// </summary>
        private Boolean m_bZoomSliderMoved;
        /// <summary>
        /// Last known viewport size of the scroll viewer. Init, HandleSetZoom, OnSizeChanged and
        /// OnScrollChanged refresh it.
        /// </summary>
        protected Size m_ActualViewsize;
        /// <summary>
        /// Used as the LayoutTransform, so the scroll viewer's extent grows and shrinks with the
        /// zoom.
        /// </summary>
        private ScaleTransform m_ScaleTransform;
        /// <summary>
        /// Host scroll viewer; it is dereferenced without null checks almost everywhere, so Init
        /// must be called before use.
        /// </summary>
        private ScrollViewer m_ParentSizingControl;
        private MainCommands m_ViewMode;
        /// <summary>
        /// Divider position as a fraction of image width (vertical split) or height (horizontal
        /// split); every setter clamps it to 0..1.
        /// </summary>
        private Double m_TileFactor;
        /// <summary>
        /// Lower zoom limit; it stays 0 until InitRange raises it.
        /// </summary>
        private Double m_MinZoomFactor;

        /// <summary>
        /// Press position relative to the main window rather than this canvas, because the canvas
        /// itself moves while it is scrolled.
        /// </summary>
        private Point m_MouseDownPoint;
        /// <summary>
        /// Scroll offsets at press time; OnMouseMove adds the pointer displacement to them while
        /// panning.
        /// </summary>
        private Double m_ScrollStartX;
        private Double m_ScrollStartY;

        /// <summary>
        /// esMoveLine drags the divider, esPanning scrolls the view, and esNothing is idle.
        /// </summary>
        private enum editStates
        {
            esNothing,
            esMoveLine,
            esPanning,
        }
        private editStates m_EditState;

        /// <summary>
        /// Set during hover when the pointer is within 5 screen pixels of the divider; a press then
        /// starts dragging instead of panning.
        /// </summary>
        private Boolean m_bIsNearLine;
        /// <summary>
        /// True when the pointer is within 20 pixels of the viewport's right or bottom edge; a
        /// press there does not start panning.
        /// </summary>
        private Boolean m_bOnScrollbar;

        /// <summary>
        /// Splitter graphics loaded in Init. OnRender draws the image drawings scaled by
        /// getScaleFactor and renders the nine-patch ones into bitmaps used as label backgrounds.
        /// </summary>
        private ImageDrawing m_Splitter_Horz;
        private ImageDrawing m_Splitter_Vert;
        private ImageDrawing m_Splitter_Arrow_h1;
        private ImageDrawing m_Splitter_Arrow_h2;
        private ImageDrawing m_Splitter_Arrow_v1;
        private ImageDrawing m_Splitter_Arrow_v2;
        private NinePatchImage m_Splitter_Text_Ovl_tl;
        private NinePatchImage m_Splitter_Text_Ovl_tr;
        private NinePatchImage m_Splitter_Text_Ovl_bl;
        private NinePatchImage m_Splitter_Text_Ovl_br;

        /// <summary>
        /// Starts with zoom 1, the divider at the middle and the original-only view. Nothing
        /// touches the scroll viewer until Init.
        /// </summary>
        public ExportDlgPictureView()
        {
            this.m_ParentSizingControl = null;
            this.m_fZoom = 1.0;
            this.m_f1Zoom = 1.0;
            this.m_nDelta = 0;
            this.m_bZoomSliderMoved = false;
            this.m_ActualViewsize.Width = 0;
            this.m_ActualViewsize.Height = 0;
            this.m_OriginalImageBrush = null;
            this.m_DstImageBrush = null;
            this.m_TileFactor = 0.5;
            this.m_ViewMode = MainCommands.vm_original;
            m_bIsNearLine = false;
            m_bOnScrollbar = false;
            m_EditState = editStates.esNothing;
        }

        public void Init
            (
                ScrollViewer ParentSizingControl, IZoomControl zoomControl
            )
        {
            m_ZoomControl = zoomControl;
            this.m_ParentSizingControl = ParentSizingControl;
            this.m_ViewMode = MainCommands.vm_original;
            // Takes the viewport size as it is now; HandleSetZoom and the size and scroll handlers
            // keep it current later.
            m_ActualViewsize = new System.Windows.Size(m_ParentSizingControl.ViewportWidth, m_ParentSizingControl.ViewportHeight);

            TransformGroup group = new TransformGroup();
            this.m_ScaleTransform = new ScaleTransform(m_fZoom, m_fZoom);
            group.Children.Add(this.m_ScaleTransform);
            // A layout transform, unlike a render transform, changes the size the canvas reports
            // to layout, so the scroll viewer's extent and scroll bars follow the zoom.
            this.LayoutTransform = group;

            // Explicit casts: a resource of another type throws here, while a null resource passes
            // and is handled in OnRender only for the two splitter lines.
            m_Splitter_Horz = (ImageDrawing)MainWindow.Instance.loadResource("splitter_hor");
            m_Splitter_Vert = (ImageDrawing)MainWindow.Instance.loadResource("splitter_vert");
            m_Splitter_Arrow_h1 = (ImageDrawing)MainWindow.Instance.loadResource("splitter_arrow_h1");
            m_Splitter_Arrow_h2 = (ImageDrawing)MainWindow.Instance.loadResource("splitter_arrow_h2");
            m_Splitter_Arrow_v1 = (ImageDrawing)MainWindow.Instance.loadResource("splitter_arrow_v1");
            m_Splitter_Arrow_v2 = (ImageDrawing)MainWindow.Instance.loadResource("splitter_arrow_v2");
            m_Splitter_Text_Ovl_tl = (NinePatchImage)MainWindow.Instance.loadResource("splitter_text_ovl_tl");
            m_Splitter_Text_Ovl_tr = (NinePatchImage)MainWindow.Instance.loadResource("splitter_text_ovl_tr");
            m_Splitter_Text_Ovl_bl = (NinePatchImage)MainWindow.Instance.loadResource("splitter_text_ovl_bl");
            m_Splitter_Text_Ovl_br = (NinePatchImage)MainWindow.Instance.loadResource("splitter_text_ovl_br");
        }

        public MainCommands GetViewMode()
        {
            return m_ViewMode;
        }

        /// <summary>
        /// Scrolls or fits the view. Steps are one twentieth of the canvas Width or Height, which
        /// is in image pixels but applied to a scaled offset, so a 4000-pixel-wide image always
        /// scrolls by 200 units whatever the zoom.
        /// </summary>
        public void handleMoveCommand(MainCommands command, Boolean bDoInavlidateVisual)
        {
            switch(command)
            {
                case MainCommands.move_left:
                // Scrolling is skipped when the matching scroll bar is hidden, that is, when the
                // whole extent already fits.
                if (m_ParentSizingControl.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                {
                    m_ParentSizingControl.ScrollToHorizontalOffset(m_ParentSizingControl.HorizontalOffset - this.Width / 20);
                }
                break;

                case MainCommands.move_right:
                if (m_ParentSizingControl.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                {
                    m_ParentSizingControl.ScrollToHorizontalOffset(m_ParentSizingControl.HorizontalOffset + this.Width / 20);
                }
                break;

                case MainCommands.move_up:
                if (m_ParentSizingControl.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    m_ParentSizingControl.ScrollToVerticalOffset(m_ParentSizingControl.VerticalOffset - this.Height / 20);
                }
                break;

                case MainCommands.move_down:
                if (m_ParentSizingControl.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    m_ParentSizingControl.ScrollToVerticalOffset(m_ParentSizingControl.VerticalOffset + this.Height / 20);
                }
                break;

                case MainCommands.zoom_fit:
                // Fitting is delegated to the zoom control, which is expected to call back into
                // SetZoomExternal or similar; the repaint runs only when the caller asks for it.
                m_ZoomControl?.ZoomToFit();
                if(bDoInavlidateVisual) doInvalidateVisual();
                break;
                
                default:
                break;
            }
        }

        public void SetTileFactor(double fValue)
        {
            // Clamps to 0..1, so 1.3 becomes 1 and -0.2 becomes 0. It does not repaint, so callers
            // that need an immediate redraw must invalidate.
            m_TileFactor = Math.Min(1, (Math.Max(0, fValue)));

            UpdateViewBoxes();
        }

        public void SetViewMode(MainCommands command)
        {
            // Returns early when nothing changes, which also skips storing the setting.
            if (m_ViewMode == command) return;

            // Without a preview brush, every request falls back to the original-only view.
            if (m_DstImageBrush == null)
                m_ViewMode = MainCommands.vm_original;
            else
                m_ViewMode = command;

            // Persists the chosen mode as an integer under the view-mode setting name.
            MainWindow.Instance.StoreInt(Globals.REG_VIEWMODENAME, (Int32)m_ViewMode);

            UpdateViewBoxes();

            doInvalidateVisual();
        }

        /// <summary>
        /// Replaces the displayed image. It releases the old original source and fully destroys the
        /// preview, then either clears everything for a null or invalid processor or builds a new
        /// brush and resets zoom and divider.
        /// </summary>
        public void setOriginalImageData(Interop.classes.PO_ImageProcessorObject imageProcessor)
        {
            // The cast assumes the original brush's source is always an
            // ImageProcessorBitmapSource, which this method is the only one to assign.
            if (m_OriginalImageBrush != null && m_OriginalImageBrush.ImageSource != null)
            {
                ((ImageProcessorBitmapSource)m_OriginalImageBrush.ImageSource).DisposeBrush();
                ((ImageProcessorBitmapSource)m_OriginalImageBrush.ImageSource).DisposeImage();
                m_OriginalImageBrush.ImageSource = null;
                m_OriginalImageBrush = null;
            }

            if (m_DstImageBrush != null && m_DstImageBrush.ImageSource != null)
            {
                // Passing true also nulls m_DstImageBrush, so after a new image loads no preview
                // exists until setModifiedImage is called.
                DisposeDstImageBrush(true);
            }

            if(imageProcessor == null || imageProcessor.IsValid() == false)
            {
                m_DstImageBrush = null;
                m_OriginalImageBrush = null;
                // A zero size makes UpdateZoomRanges return early and makes OnRender draw nothing.
                m_OriginalImageSize = new Size(0,0);
                UpdateZoomRanges();
                UpdateViewBoxes();

                InvalidateVisual();
                return;
            }

            m_OriginalImageSize = new Size(imageProcessor.GetRealWidth(), imageProcessor.GetRealHeight());

            // m_OriginalImageBrush is nulled above whenever it had a source, so a fresh brush is
            // normally created here.
            if (m_OriginalImageBrush == null)
            {
                this.m_OriginalImageBrush = new ImageBrush();
            }

            m_OriginalImageBrush.ImageSource = new ImageProcessorBitmapSource(imageProcessor,
                                        Globals.PictureIdModified100Percent, (int)m_OriginalImageSize.Width, (int)m_OriginalImageSize.Height);
            // Absolute viewbox units let UpdateViewBoxes give regions in image pixels; with
            // Stretch.None and no tiling, each region is drawn one to one into the matching
            // rectangle in OnRender.
            m_OriginalImageBrush.ViewboxUnits = BrushMappingMode.Absolute;
            m_OriginalImageBrush.TileMode = TileMode.None;
            m_OriginalImageBrush.Stretch = Stretch.None;

            UpdateZoomRanges();
            UpdateViewBoxes();

            // Sizing the canvas to the image keeps canvas coordinates equal to image pixels; the
            // scale transform alone decides the on-screen size.
            this.Width = m_OriginalImageSize.Width;
            this.Height = m_OriginalImageSize.Height;

            // Requests zoom 1 / 0.5 = 2, clamped by the range just computed. This zoom is then
            // used by the divider placement on the next line.
            HandleSet100ZoomTopLeft();
            // Must follow the zoom step: at zoom 2 the divider lands in the middle of the viewport
            // when the view is scrolled to the left edge.
            HandleSetDividerToCenterOfWindow();

            // Forces a full collection and waits for finalizers, so already unreachable objects
            // from the released sources are collected and finalized before returning.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Installs a new preview bitmap. The old source's brush resources are released but the
        /// brush object is kept, and the view is switched to the vertical split.
        /// </summary>
        public void setModifiedImage(BitmapSource ModifiedImageObject)
        {
            if(m_DstImageBrush == null)
            {
                this.m_DstImageBrush = new ImageBrush();
            }

            // Passing false keeps the image and the brush; only sources of type
            // ImageProcessorBitmapSource are touched at all.
            DisposeDstImageBrush(false);

            // When null is passed, the brush keeps whatever ImageSource it had.
            if (ModifiedImageObject != null)
            {
                m_DstImageBrush.ImageSource = ModifiedImageObject;
                m_DstImageBrush.ViewboxUnits = BrushMappingMode.Absolute;
                m_DstImageBrush.TileMode = TileMode.None;
                m_DstImageBrush.Stretch = Stretch.None;
            }

            // We are forcing vertical view mode
            m_ViewMode = MainCommands.vm_vertical;

            // Unlike SetViewMode, the forced mode is neither stored as a setting nor repainted
            // here.
            UpdateViewBoxes();

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Computes the zoom that fits the whole image and lets the zoom control derive the allowed
        /// range from it.
        /// </summary>
        private void UpdateZoomRanges()
        {
            // No image loaded: the previous limits are left as they are.
            if (Math.Abs(m_OriginalImageSize.Width) < 0.00001 ||
                    Math.Abs(m_OriginalImageSize.Height) < 0.00001)
            {
                return;
            }

            // For a 1000x800 viewport and a 4000x2000 image this gives min(0.25, 0.4) = 0.25.
            double fFitZoom = Math.Min(m_ActualViewsize.Width / m_OriginalImageSize.Width,
                                        m_ActualViewsize.Height / m_OriginalImageSize.Height);

            // Defaults before InitRange adjusts them; with no zoom control the range stays 0..20.
            m_MaxZoomFactor = 20.0;

            m_MinZoomFactor = 0.0;

            m_ZoomControl?.InitRange(fFitZoom, ref m_MinZoomFactor, ref m_MaxZoomFactor);
        }

        /// <summary>
        /// Releases the preview source's resources. With bDestroyImage true it also frees the image
        /// and drops the brush, which makes the view fall back to original-only on the next
        /// SetViewMode.
        /// </summary>
        void DisposeDstImageBrush(Boolean bDestroyImage)
        {
            if (m_DstImageBrush != null && m_DstImageBrush.ImageSource != null)
            {
                ImageProcessorBitmapSource source = m_DstImageBrush.ImageSource as ImageProcessorBitmapSource;
                if (source != null)
                {
                    source.DisposeBrush();
                    if (bDestroyImage == true)
                    {
                        source.DisposeImage();
                        source = null;
                        this.m_DstImageBrush = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 1 / zoom. At zoom 2 this is 0.5, so a size of 7 * 0.5 = 3.5 canvas units appears
        /// as 7 screen pixels.
        /// </summary>
        public double getScaleFactor()
        {
            return m_f1Zoom;
        }

        public void doInvalidateVisual()
        {
            this.InvalidateVisual();
        }

        /// <summary>
        /// Sets each brush's viewbox to the image region it shows in the current mode. OnRender
        /// draws the same regions, so both halves line up pixel for pixel across the divider.
        /// </summary>
        private void UpdateViewBoxes()
        {
            if (m_OriginalImageBrush == null) return;

            Double fWidth  = m_OriginalImageSize.Width;
            Double fHeight = m_OriginalImageSize.Height;

            switch(m_ViewMode)
            {
                case MainCommands.vm_original:
                // vm_preview and any other mode also land here and show the full image in both
                // brushes.
                default:
                    m_OriginalImageBrush.Viewbox = new Rect(0, 0, fWidth, fHeight);
                    if (m_DstImageBrush != null)
                    {
                        m_DstImageBrush.Viewbox = new Rect(0, 0, fWidth, fHeight);
                    }
                    break;

                case MainCommands.vm_horizontal:
                    // With a height of 2000 and a factor of 0.25, the original shows rows 0..500
                    // and the preview rows 500..2000.
                    m_OriginalImageBrush.Viewbox  = new Rect(0, 0, fWidth, fHeight * m_TileFactor);
                    if (m_DstImageBrush != null)
                    {
                        m_DstImageBrush.Viewbox = new Rect(0, fHeight * m_TileFactor , fWidth, fHeight - fHeight * m_TileFactor);
                    }
                    break;

                case MainCommands.vm_vertical:
                    // With a width of 4000 and a factor of 0.25, the original shows columns
                    // 0..1000 and the preview columns 1000..4000.
                    m_OriginalImageBrush.Viewbox = new Rect(0, 0, fWidth * m_TileFactor, fHeight);
                    if (m_DstImageBrush != null) 
                    {
                        m_DstImageBrush.Viewbox = new Rect(fWidth * m_TileFactor, 0, fWidth - fWidth * m_TileFactor, fHeight);
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws a label: the background at 50 % opacity, then the text at 60 % centered in it. A
        /// 50x10 text in a 70x20 box is offset by (10, 5).
        /// </summary>
        protected void RenderText(DrawingContext dc, RenderTargetBitmap Background, Point Pos, Size BackgroundSize, FormattedText text)
        {
            dc.PushOpacity(0.5);
            dc.DrawImage(Background, new Rect(Pos,BackgroundSize));
            dc.Pop();

            dc.PushOpacity(0.6);
            dc.DrawText( text,
                new Point(Pos.X + (BackgroundSize.Width - text.Width) / 2,
                            Pos.Y + (BackgroundSize.Height - text.Height) / 2) );
            dc.Pop();
        }

        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            base.OnRender(dc);

            // Nothing is drawn without an image or with an empty size.
            if (m_OriginalImageBrush == null || m_OriginalImageSize.Width <= 0 || m_OriginalImageSize.Height <= 0)
            {
                return;
            }

            if (AshLangManager.CurrentLanguage != null)
            {
                String szStr = AshLangManager.CurrentLanguage.FullID;
            }

            // Font size 7 times the inverse zoom gives labels a constant 7-unit size on screen.
            FormattedText text1 = utils.common.createTextObject(Lang._("Photooptimizer.PictureView.Original", "Original"), 7 * getScaleFactor());
            FormattedText text2 = utils.common.createTextObject(Lang._("Photooptimizer.PictureView.Preview", "Preview"), 7 * getScaleFactor());
            text1.SetForegroundBrush(System.Windows.Media.Brushes.White);
            text2.SetForegroundBrush(System.Windows.Media.Brushes.White);

            // The label background is 40 % larger than the bigger of the two texts, so the same
            // box fits both.
            Size BackgroundSize = new Size(
                System.Math.Max(text1.Width,text2.Width) * 1.4,
                System.Math.Max(text1.Height,text2.Height) * 1.4  );

            RenderTargetBitmap tl = null;
            RenderTargetBitmap tr = null;
            RenderTargetBitmap bl = null;
            RenderTargetBitmap br = null;

            // Ensures each size truncates to at least 1 pixel, since a RenderTargetBitmap cannot
            // be zero-sized. The nine-patch backgrounds are re-rendered and frozen on every paint.
            if (BackgroundSize.Height >= 1 && BackgroundSize.Width >= 1)
            {
                {
                    tl = new RenderTargetBitmap((int)BackgroundSize.Width, (int)BackgroundSize.Height, 96, 96, PixelFormats.Pbgra32);
                    m_Splitter_Text_Ovl_tl.Measure(BackgroundSize);
                    m_Splitter_Text_Ovl_tl.Arrange(new Rect(new Point(0, 0), BackgroundSize));
                    tl.Render(m_Splitter_Text_Ovl_tl);
                    tl.Freeze();

                    tr = new RenderTargetBitmap((int)BackgroundSize.Width, (int)BackgroundSize.Height, 96, 96, PixelFormats.Pbgra32);
                    m_Splitter_Text_Ovl_tr.Measure(BackgroundSize);
                    m_Splitter_Text_Ovl_tr.Arrange(new Rect(new Point(0, 0), BackgroundSize));
                    tr.Render(m_Splitter_Text_Ovl_tr);
                    tr.Freeze();
                }

                {
                    bl = new RenderTargetBitmap((int)BackgroundSize.Width, (int)BackgroundSize.Height, 96, 96, PixelFormats.Pbgra32);
                    m_Splitter_Text_Ovl_bl.Measure(BackgroundSize);
                    m_Splitter_Text_Ovl_bl.Arrange(new Rect(new Point(0, 0), BackgroundSize));
                    bl.Render(m_Splitter_Text_Ovl_bl);
                    bl.Freeze();

                    br = new RenderTargetBitmap((int)BackgroundSize.Width, (int)BackgroundSize.Height, 96, 96, PixelFormats.Pbgra32);
                    m_Splitter_Text_Ovl_br.Measure(BackgroundSize);
                    m_Splitter_Text_Ovl_br.Arrange(new Rect(new Point(0, 0), BackgroundSize));
                    br.Render(m_Splitter_Text_Ovl_br);
                    br.Freeze();
                }
            }

            Double fWidth = m_OriginalImageSize.Width;
            Double fHeight = m_OriginalImageSize.Height;

            switch (m_ViewMode)
            {
                case MainCommands.vm_original:
                    {
                        // Label in the bottom-right corner of the image.
                        dc.DrawRectangle(this.m_OriginalImageBrush, null, new Rect(0, 0, fWidth, fHeight));

                        if (text1 != null && BackgroundSize.Height >= 1 && BackgroundSize.Width >= 1)
                        {
                            RenderText(dc, tl,
                                new Point(
                                fWidth - BackgroundSize.Width,
                                fHeight - BackgroundSize.Height), BackgroundSize, text1);
                        }
                    }
                    break;

                case MainCommands.vm_preview:
                    {
                        // The preview fills the canvas and gets the same bottom-right label.
                        dc.DrawRectangle(this.m_DstImageBrush, null, new Rect(0, 0, fWidth, fHeight));

                        if (text2 != null && BackgroundSize.Height >= 1 && BackgroundSize.Width >= 1)
                        {
                            RenderText(dc, tl, new Point(
                                fWidth - BackgroundSize.Width, 
                                fHeight - BackgroundSize.Height), BackgroundSize, text2);
                        }
                    }
                    break;

                case MainCommands.vm_vertical:
                    {
                        // Divider position in canvas units, such as 0.25 * 4000 = 1000.
                        Double x = m_TileFactor * fWidth;

                        dc.DrawRectangle( this.m_OriginalImageBrush, null, new Rect(0, 0, x, fHeight));
                        dc.DrawRectangle( this.m_DstImageBrush, null, new Rect(x, 0, fWidth - x, fHeight));

                        if (m_Splitter_Vert != null)
                        {
                            // The splitter image is placed relative to the line by its own Rect.X
                            // offset, stretched over the full height, and scaled in width to stay
                            // constant on screen.
                            dc.DrawImage(m_Splitter_Vert.ImageSource,
                                new Rect(
                                    x + m_Splitter_Vert.Rect.X * getScaleFactor(), 
                                    0,
                                    m_Splitter_Vert.Rect.Width * getScaleFactor(), 
                                    fHeight));

                            // The arrows sit 4 screen pixels left and right of the line and 2
                            // screen pixels below the top; their drawings are used only when the
                            // vertical splitter image loaded.
                            dc.DrawImage(m_Splitter_Arrow_v1.ImageSource,
                                new Rect(
                                    x - (4 + m_Splitter_Arrow_v1.Rect.Width) * getScaleFactor(),
                                    2 * getScaleFactor(),
                                    m_Splitter_Arrow_v1.Rect.Width * getScaleFactor(),
                                    m_Splitter_Arrow_v1.Rect.Height * getScaleFactor())
                            );

                            dc.DrawImage(m_Splitter_Arrow_v2.ImageSource,
                                new Rect(
                                    x + 4 * getScaleFactor(),
                                    2 * getScaleFactor(),
                                    m_Splitter_Arrow_v2.Rect.Width * getScaleFactor(),
                                    m_Splitter_Arrow_v2.Rect.Height * getScaleFactor())
                            );
                        }
                        else
                        {
                            // Without the splitter image, a 1-screen-pixel white line marks the
                            // divider.
                            Pen pen = new Pen(Brushes.White, 1 * getScaleFactor());
                            dc.DrawLine(pen, new Point(x, 0), new Point(x, fHeight));
                        }

                        if (text1 != null && BackgroundSize.Height >= 1 && BackgroundSize.Width >= 1)
                        {
                            // "Original" is drawn just left of the divider at the top and
                            // "Preview" just right of it.
                            RenderText(dc, tl, new Point(
                                x - 2 * getScaleFactor() - BackgroundSize.Width, 0),
                                BackgroundSize, text1);
                        }

                        if (text2 != null && BackgroundSize.Height >= 1 && BackgroundSize.Width >= 1)
                        {
                            RenderText(dc, tr, new Point(
                                x + 2 * getScaleFactor(), 
                                0), BackgroundSize, text2);
                        }
                    }
                    break;

                case MainCommands.vm_horizontal:
                    {
                        // Divider position in canvas rows, such as 0.25 * 2000 = 500.
                        Double y = m_TileFactor * fHeight;

                        dc.DrawRectangle(this.m_OriginalImageBrush, null, new Rect(0, 0, fWidth, y));
                        dc.DrawRectangle(this.m_DstImageBrush, null, new Rect(0, y, fWidth, fHeight - y));

                        if (m_Splitter_Horz != null)
                        {
                            dc.DrawImage(m_Splitter_Horz.ImageSource,
                                new Rect(
                                    0, 
                                    y + m_Splitter_Horz.Rect.Y * getScaleFactor(), 
                                    fWidth, 
                                    m_Splitter_Horz.Rect.Height * getScaleFactor()));

                            // Both arrows are aligned using the width of the first arrow, 2 screen
                            // pixels from the right edge, one above and one below the line.
                            dc.DrawImage(m_Splitter_Arrow_h1.ImageSource,
                                new Rect(
                                    fWidth - (m_Splitter_Arrow_h1.Rect.Width + 2) * getScaleFactor(),
                                    y - (4 + m_Splitter_Arrow_h1.Rect.Height) * getScaleFactor(),
                                    m_Splitter_Arrow_h1.Rect.Width * getScaleFactor(),
                                    m_Splitter_Arrow_h1.Rect.Height * getScaleFactor())
                            );

                            dc.DrawImage(m_Splitter_Arrow_h2.ImageSource,
                                new Rect(
                                    fWidth - (m_Splitter_Arrow_h1.Rect.Width + 2) * getScaleFactor(),
                                    y + 4 * getScaleFactor(),
                                    m_Splitter_Arrow_h2.Rect.Width * getScaleFactor(),
                                    m_Splitter_Arrow_h2.Rect.Height * getScaleFactor())
                            );
                        }
                        else
                        {
                            Pen pen = new Pen(Brushes.White, 1 * getScaleFactor());
                            dc.DrawLine(pen, new Point(0, y), new Point(fWidth, y));
                        }

                        if (text1 != null && BackgroundSize.Height >= 1 && BackgroundSize.Width >= 1)
                        {
                            // Labels sit at the left edge, "Original" above the line and "Preview"
                            // below it; these gaps are in canvas units and are not scaled.
                            RenderText(dc, tr, new Point(0, y - 4 - BackgroundSize.Height),
                                BackgroundSize, text1);
                        }

                        if (text2 != null && BackgroundSize.Height >= 1 && BackgroundSize.Width >= 1)
                        {
                            RenderText(dc, br, new Point(0, y + 2), BackgroundSize, text2);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Treats magnitudes below 1e-5 as zero to avoid dividing by a near-zero extent ratio.
        /// </summary>
        Boolean IsNearNull(Double fValue)
        {
            return Math.Abs(fValue) < 0.00001;
        }

        public void HandleSet100ZoomTopLeft()
        {
            // 1 / 0.5 requests zoom 2; HandleSetZoom clamps it and reports 2 / 0.95 to the zoom
            // control. The scroll position is not changed.
            HandleSetZoom(1 / 0.5);
        }

        /// <summary>
        /// Places the divider at a quarter of the viewport width in image pixels, which is the
        /// viewport middle at zoom 2. For a viewport of 1000 and an image of 4000 this gives
        /// 0.0625, that is, column 250. Nothing changes when the image is no wider than the
        /// viewport.
        /// </summary>
        public void HandleSetDividerToCenterOfWindow()
        {
            if (m_ActualViewsize.Width < m_OriginalImageSize.Width)
            {
                double fValue = Math.Min(1, Math.Max(0, m_ActualViewsize.Width / m_OriginalImageSize.Width * 0.25));
                SetTileFactor(fValue);
            }
        }

        /// <summary>
        /// Zooms so the rectangle fits the viewport times fFactor, then scrolls to center it. For a
        /// 1000x800 viewport, a 4000x2000 rectangle and a factor of 0.95: min(0.25, 0.4) * 0.95 =
        /// 0.2375.
        /// </summary>
        public void HandleZoomRectangle(Point point1, Point point2, double fFactor)
        {
            // Zoom so that user see the region defined by the two points completely

            if (Math.Abs((point2.X - point1.X)) < 0.00001) return;
            if (Math.Abs((point2.Y - point1.Y)) < 0.00001) return;

            double fZoomX = m_ActualViewsize.Width / (point2.X - point1.X);
            double fZoomY = m_ActualViewsize.Height / (point2.Y - point1.Y);

            HandleSetZoom(Math.Min(fZoomX, fZoomY) * fFactor);

            // Forces layout so the extent reflects the new transform before the offsets are
            // computed.
            m_ParentSizingControl.UpdateLayout();

            // The real zoom after layout, which can differ from the request because of clamping.
            double fCurrentZoom1X = m_ParentSizingControl.ExtentWidth / ActualWidth;
            double fCurrentZoom1Y = m_ParentSizingControl.ExtentHeight / ActualHeight;

            if(IsNearNull(fCurrentZoom1X) || IsNearNull(fCurrentZoom1Y))
            {
                return;
            }

            // Half the spare visible width in image pixels. In the example, 1000 / 0.2375 ≈ 4210.5
            // visible minus 4000 gives about 105.3 on each side.
            double fDiffX = (m_ParentSizingControl.ViewportWidth / fCurrentZoom1X - (point2.X - point1.X)) / 2;
            double fDiffY = (m_ParentSizingControl.ViewportHeight / fCurrentZoom1Y - (point2.Y - point1.Y)) / 2;

            // Offsets are scaled back to extent units so that the rectangle starts fDiffX image
            // pixels from the viewport's left edge.
            m_ParentSizingControl.ScrollToHorizontalOffset((point1.X - fDiffX) * fCurrentZoom1X);
            m_ParentSizingControl.ScrollToVerticalOffset((point1.Y - fDiffY) * fCurrentZoom1Y);
        }

        /// <summary>
        /// Slider values are scaled by 0.95, the inverse of the division in HandleSetZoom, so a
        /// value of 1.0 sets zoom 0.95 and reports back 1.0. It keeps the viewport center fixed.
        /// </summary>
        public void SetZoomExternal(double fValue)
        {
            m_bZoomSliderMoved = true;
            HandleZoomDeltaOnMidOfControl(fValue * 0.95);
        }

        private void HandleSetZoom(double fFactor)
        {
            // Clamps into the current range; an out-of-range request such as 50 becomes
            // m_MaxZoomFactor.
            m_fZoom = Math.Max(m_MinZoomFactor, Math.Min(fFactor, m_MaxZoomFactor));

            // A zero result is stored in m_fZoom, but the transform and m_f1Zoom keep their
            // previous values, which avoids dividing by zero.
            if (Math.Abs(m_fZoom) < 0.00001)
            {
                return;
            }

            m_f1Zoom = 1.0 / m_fZoom;
            m_ScaleTransform.ScaleX = m_fZoom;
            m_ScaleTransform.ScaleY = m_fZoom;

            // Reads the viewport before any layout pass has applied the new scale.
            m_ActualViewsize = new System.Windows.Size(m_ParentSizingControl.ViewportWidth, m_ParentSizingControl.ViewportHeight);

            // Reports zoom / 0.95, matching the scaling in SetZoomExternal.
            m_ZoomControl?.SetValue(m_fZoom / 0.95);
        }

        private void HandleZoomDeltaOnMidOfControl(double fNewZoom)
        {
            // Zoom so that we are on middle of the picture for the moment
            double fCenterViewportX = m_ParentSizingControl.ViewportWidth / 2;
            // Finds the canvas point under the viewport center before zooming, then after layout
            // finds where that point moved and scrolls by the difference to bring it back to the
            // center.
            double fCenterViewportY = m_ParentSizingControl.ViewportHeight / 2;

            Point TranslatedPosition = m_ParentSizingControl.TranslatePoint(new Point(fCenterViewportX, fCenterViewportY), this);

            HandleSetZoom(fNewZoom);

            m_ParentSizingControl.UpdateLayout();

            Point TranslatedPosition1 = this.TranslatePoint(new Point(TranslatedPosition.X, TranslatedPosition.Y), m_ParentSizingControl);

            double fDiffX = TranslatedPosition1.X - fCenterViewportX;
            double fDiffY = TranslatedPosition1.Y - fCenterViewportY;

            // Shifts of 1 pixel or less are ignored, and offsets are kept at 0 or above.
            if (Math.Abs(fDiffX) > 1)
            {
                double fNewX = Math.Max(0, m_ParentSizingControl.HorizontalOffset + fDiffX);
                m_ParentSizingControl.ScrollToHorizontalOffset(fNewX);
            }

            if (Math.Abs(fDiffY) > 1)
            {
                double fNewY = Math.Max(0, m_ParentSizingControl.VerticalOffset + fDiffY);
                m_ParentSizingControl.ScrollToVerticalOffset(fNewY);
            }
        }

        /// <summary>
        /// Keeps the canvas point under the mouse fixed. Going from zoom 1 to 1.2 with the pointer
        /// at x = 500 and offset 0, the pointer afterwards maps to 500 / 1.2 ≈ 416.7, so the offset
        /// grows by 83.3 * 1.2 = 100 and canvas point 500 returns under the pointer.
        /// </summary>
        private void HandleZoomDeltaOnMousePos(double fDelta, MouseWheelEventArgs e)
        {
            Point TranslatedPosition = e.GetPosition(this);

            HandleSetZoom(m_fZoom * fDelta);

            m_ParentSizingControl.UpdateLayout();

            Point TranslatedPosition1 = e.GetPosition(this);

            double fDiffX = TranslatedPosition1.X - TranslatedPosition.X;
            double fDiffY = TranslatedPosition1.Y - TranslatedPosition.Y;

            if (Math.Abs(fDiffX) > 1)
            {
                // The difference is in canvas units, so it is multiplied by the new zoom to get
                // scroll units.
                double fNewX = Math.Max(0, m_ParentSizingControl.HorizontalOffset - fDiffX * m_fZoom);
                m_ParentSizingControl.ScrollToHorizontalOffset(fNewX);
            }

            if (Math.Abs(fDiffY) > 1)
            {
                double fNewY = Math.Max(0, m_ParentSizingControl.VerticalOffset - fDiffY * m_fZoom);
                m_ParentSizingControl.ScrollToVerticalOffset(fNewY);
            }
        }

        /// <summary>
        /// Ignored until Init has run. While the user has not zoomed with Ctrl+wheel or the slider,
        /// each resize refits the whole image with a 5 % margin.
        /// </summary>
        public void OnSizeChanged(System.Windows.SizeChangedEventArgs e)
        {
            if(m_ParentSizingControl == null)
            {
                return;
            }

            m_ActualViewsize = e.NewSize;

            if (m_OriginalImageBrush != null && m_nDelta == 0 && m_bZoomSliderMoved == false)
            {
                this.Width = m_OriginalImageSize.Width;
                this.Height = m_OriginalImageSize.Height;

                // Runs before UpdateZoomRanges, so the clamp uses the range computed for the
                // previous viewport size.
                HandleZoomRectangle(new Point(0, 0), new Point(m_OriginalImageSize.Width, m_OriginalImageSize.Height), 0.95);
                UpdateZoomRanges();
            }
        }

        /// <summary>
        /// Keeps the stored viewport size current, which the scroll-bar band test in OnMouseMove
        /// relies on.
        /// </summary>
        public void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            m_ActualViewsize = new Size(e.ViewportWidth,e.ViewportHeight);
        }

        public virtual void HandleCaptureMouse()
        {
            this.CaptureMouse();
        }
        /// <summary>
        /// Releasing is skipped when the canvas does not hold the capture.
        /// </summary>
        public virtual void HandleReleaseMouse()
        {
            if (this.IsMouseCaptured)
                this.ReleaseMouseCapture();
        }

        /// <summary>
        /// Decides the drag mode for a press. It relies on the order of MainCommands values:
        /// anything below vm_horizontal is treated as a view without a divider and always pans. In
        /// split views the divider is dragged when the pointer is near it.
        /// </summary>
        public void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_MouseDownPoint = e.GetPosition(MainWindow.Instance);

            if (m_OriginalImageBrush == null)
            {
                m_EditState = editStates.esNothing;
                doInvalidateVisual();
                return;
            }

            // None of the splitting modes active?
            if (m_ViewMode < MainCommands.vm_horizontal && !m_bOnScrollbar)
            {
                m_EditState = editStates.esPanning;
                HandleCaptureMouse();

                m_ScrollStartX = m_ParentSizingControl.HorizontalOffset;
                m_ScrollStartY = m_ParentSizingControl.VerticalOffset;


                doInvalidateVisual();
                return;
            }

            // Dragging the divider does not capture the mouse. A press on the scroll-bar band that
            // is not near the line leaves the edit state unchanged.
            if (m_bIsNearLine)
                m_EditState = editStates.esMoveLine;
            else if (!m_bOnScrollbar)
            {
                m_EditState = editStates.esPanning;
                HandleCaptureMouse();
            }

            if (m_EditState == editStates.esPanning)
            {
                m_ScrollStartX = m_ParentSizingControl.HorizontalOffset;
                m_ScrollStartY = m_ParentSizingControl.VerticalOffset; 
            }

            doInvalidateVisual();
        }
        /// <summary>
        /// Every release ends panning or dragging and frees the capture.
        /// </summary>
        public void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            HandleReleaseMouse();

            m_EditState = editStates.esNothing;
            doInvalidateVisual();
        }

        /// <summary>
        /// Scrolls while panning, moves the divider while dragging, and otherwise updates the hover
        /// flags and cursor.
        /// </summary>
        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_OriginalImageBrush == null)
            {
                m_bIsNearLine = false;
                m_bOnScrollbar = false;
                doInvalidateVisual();
                return;
            }

            if (m_EditState == editStates.esPanning)
            {
                Point newpos = e.GetPosition(MainWindow.Instance);
                // Offset is the start plus the press point minus the current point, so moving the
                // pointer 50 pixels right scrolls 50 units left and the content follows the
                // pointer.
                m_ParentSizingControl.ScrollToHorizontalOffset(m_ScrollStartX + m_MouseDownPoint.X - newpos.X);
                m_ParentSizingControl.ScrollToVerticalOffset(m_ScrollStartY + m_MouseDownPoint.Y - newpos.Y);
                return;
            }

            // Views without a divider need no hover tracking.
            if (m_ViewMode < MainCommands.vm_horizontal) return;

            Point pos = e.GetPosition(this);

            if (m_EditState == editStates.esMoveLine)
            {
                // The pointer is in canvas coordinates, that is, image pixels, so dividing by the
                // image size gives the factor directly; positions outside the image are clamped to
                // 0 or 1.
                if (m_ViewMode == MainCommands.vm_vertical)
                    m_TileFactor = Math.Min(1, Math.Max(0, pos.X / m_OriginalImageSize.Width));
                else
                    m_TileFactor = Math.Min(1, Math.Max(0, pos.Y / m_OriginalImageSize.Height));

                UpdateViewBoxes();
                doInvalidateVisual();
                return;
            }

            Point posOnScrollpanel = e.GetPosition(m_ParentSizingControl);
            // The 20-pixel band along the right and bottom edges approximates the scroll bars.
            m_bOnScrollbar = (posOnScrollpanel.X > m_ActualViewsize.Width - 20) || (posOnScrollpanel.Y > m_ActualViewsize.Height - 20);

            if (m_ViewMode == MainCommands.vm_vertical)
            {
                Double linePos = m_TileFactor * m_OriginalImageSize.Width;
                // 5 screen pixels expressed in canvas units: at zoom 0.25 the scale factor is 4,
                // so the tolerance is 20 image pixels.
                m_bIsNearLine = (Math.Abs((linePos - pos.X)) < 5 * getScaleFactor());

                this.Cursor = m_bIsNearLine ? Cursors.SizeWE : Cursors.Arrow;
            }
            else
            {
                Double linePos = m_TileFactor * m_OriginalImageSize.Height;
                m_bIsNearLine = (Math.Abs((linePos - pos.Y)) < 5 * getScaleFactor());


                this.Cursor = m_bIsNearLine ? Cursors.SizeNS : Cursors.Arrow;
            }

            doInvalidateVisual();
        }

        /// <summary>
        /// With Ctrl+Shift nothing happens. Shift scrolls horizontally, Ctrl zooms around the
        /// pointer by 0.8 or 1.2, and the plain wheel scrolls vertically. The stored invert setting
        /// flips the direction.
        /// </summary>
        public void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            Boolean bCtrlKeyPressed     = (((Int32)Keyboard.Modifiers & (Int32)ModifierKeys.Control) > 0);
            Boolean bShiftKeyPressed    = (((Int32)Keyboard.Modifiers & (Int32)ModifierKeys.Shift) > 0);

            if (bCtrlKeyPressed && bShiftKeyPressed)
            {
                return;
            }

            Boolean bInvertMouewheel = MainWindow.Instance.LoadInt(Globals.REG_INVERTMOUSEWHEEL, 0) != 0;

            Boolean bZoomOut = (e.Delta < 0);
            if(bInvertMouewheel)
            {
                bZoomOut = !bZoomOut;
            }

            if (bShiftKeyPressed)
            {
                handleMoveCommand(bZoomOut ? MainCommands.move_right : MainCommands.move_left, true);
            }
            else if(bCtrlKeyPressed)
            {
                // Recording the direction stops OnSizeChanged from refitting from now on.
                m_nDelta = bZoomOut ? -1 : 1;
                HandleZoomDeltaOnMousePos(bZoomOut ? 0.8 : 1.2, e);
            }
            else
            {
                handleMoveCommand(bZoomOut ? MainCommands.move_down : MainCommands.move_up, true);
            }

            // Marking the event handled keeps the hosting scroll viewer from also scrolling by its
            // own amount.
            e.Handled = true;
            return;
        }

        private static Action EmptyDelegate = delegate () { };
    }

}

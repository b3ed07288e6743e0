/*
 * Shows an image processor's original and edited pictures on a WPF canvas, either one at a time or
 * split by a movable divider, and handles zooming, panning and wheel input inside a parent
 * ScrollViewer. Init must run first: it stores the ScrollViewer and zoom control, installs the
 * scale transform and loads the splitter and label artwork. setImageProcessor and
 * updateImagesAndSize wrap the pictures in two ImageBrushes, size the canvas to the image in
 * pixels and fit the zoom through HandleZoomRectangle. The divider position m_TileFactor is shared
 * by UpdateViewBoxes, OnRender and the mouse hit tests, and m_EditState carries a drag from mouse
 * down through move to mouse up.
 */
using Ash_Lang2;
using Ash_Lang2.Interop;
using Common;
using Photooptimizer.Interop.classes;
using Photooptimizer.classes.utils;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace Photooptimizer.classes
{
    /**
     * a drawing area
     * 
     */
    public class PictureView:Canvas, IPictureView, IInputEventListener, IZoomControlListener
    {
        /// <summary>
        /// Receives the allowed zoom range through InitRange and the current value through
        /// SetValue; may be null, and every use checks for that.
        /// </summary>
        private IZoomControl m_ZoomControl;
        /// <summary>
        /// Supplies the pictures and their pixel size; null while no image is loaded, and most
        /// handlers return early in that case.
        /// </summary>
        private PO_ImageProcessorObject m_ImageProcessorObject;
        /// <summary>
        /// Paints the original picture; its ImageSource is an ImageProcessorBitmapSource for one
        /// picture id of the processor.
        /// </summary>
        private ImageBrush m_OriginalImageBrush;
        /// <summary>
        /// Paints the modified or live picture; replaced by updateModifiedImage and nulled by
        /// DisposeDstImageBrush(true).
        /// </summary>
        private ImageBrush m_DstImageBrush;

        /// <summary>
        /// Image size in pixels, also used as the canvas Width and Height, so one canvas unit is
        /// one image pixel before the scale transform; a zero size means no image and makes
        /// OnRender draw nothing.
        /// </summary>
        private Size m_ImageSize;

        /// <summary>
        /// Scale applied on both axes, clamped by HandleSetZoom to the range [m_MinZoomFactor,
        /// m_MaxZoomFactor].
        /// </summary>
        private double m_fZoom;
        /// <summary>
        /// Reciprocal of m_fZoom, returned by getScaleFactor. Multiplying overlay sizes by it
        /// cancels the layout scale so lines, arrows and labels keep their on-screen size; at zoom
        /// 4 it is 0.25, so a 7-unit label is drawn 1.75 canvas units high and shows 7 units high.
        /// </summary>
        private double m_f1Zoom;
        /// <summary>
        /// Counts Ctrl+wheel zoom steps since the last updateModifiedImage; any nonzero count stops
        /// OnSizeChanged from refitting the image.
        /// </summary>
        private int m_nDelta;
        /// <summary>
        /// Set when the zoom comes from SetZoomExternal; like m_nDelta it blocks the refit in
        /// OnSizeChanged until updateModifiedImage clears it.
        /// </summary>
        private bool m_bZoomSliderMoved;

        /// <summary>
        /// Visible size of the ScrollViewer viewport; the basis for fit zooms and for the scrollbar
        /// band test in OnMouseMove.
        /// </summary>
        protected Size m_ActualViewsize;

        private ScaleTransform m_ScaleTransform;
        private IOutputEventListener m_OutputEventListener;
        /// <summary>
        /// Parent ScrollViewer; set by Init and dereferenced without checks by the scroll, zoom and
        /// mouse code.
        /// </summary>
        private ScrollViewer m_ParentSizingControl;
        /// <summary>
        /// Active view mode. The mouse handlers treat every mode ordered below vm_horizontal as a
        /// single-image mode with no divider.
        /// </summary>
        private MainCommands m_ViewMode;

        /// <summary>
        /// Divider position as a fraction of the image width (vertical split) or height (horizontal
        /// split), kept in [0, 1]; 0.5 splits in the middle.
        /// </summary>
        private double m_TileFactor;

        /// <summary>
        /// Lower zoom bound; reset to 0 by UpdateZoomRanges and then adjusted by the zoom control.
        /// </summary>
        private double m_MinZoomFactor;
        private double m_MaxZoomFactor = 20.0;

        /// <summary>
        /// Taken relative to the main window, which stays put while the ScrollViewer scrolls, so
        /// the drag distance does not change as the canvas moves under the pointer.
        /// </summary>
        private Point m_MouseDownPoint;
        /// <summary>
        /// Scroll offsets at the start of a pan; OnMouseMove adds the pointer travel to them.
        /// </summary>
        private double m_ScrollStartX;
        private double m_ScrollStartY;

        /// <summary>
        /// Current drag: esPanning moves the scroll offsets with the mouse, esMoveLine moves the
        /// divider, esNothing means no drag.
        /// </summary>
        private editStates m_EditState;

        /// <summary>
        /// True while the pointer is within 5 screen units of the divider; set in OnMouseMove and
        /// read on mouse down to start a divider drag.
        /// </summary>
        private bool m_bIsNearLine;
        /// <summary>
        /// True while the pointer lies in the 20-unit band along the right or bottom edge of the
        /// viewport, where a mouse down starts no pan.
        /// </summary>
        private bool m_bOnScrollbar;

        /// <summary>
        /// Divider bar artwork; OnRender draws a plain white line instead when the matching bar is
        /// null.
        /// </summary>
        private ImageDrawing m_Splitter_Horz;
        private ImageDrawing m_Splitter_Vert;

        /// <summary>
        /// Arrow artwork drawn beside a horizontal divider.
        /// </summary>
        private ImageDrawing m_Splitter_Arrow_h1;
        private ImageDrawing m_Splitter_Arrow_h2;

        /// <summary>
        /// Arrow artwork drawn beside a vertical divider.
        /// </summary>
        private ImageDrawing m_Splitter_Arrow_v1;
        private ImageDrawing m_Splitter_Arrow_v2;

        /// <summary>
        /// Label backgrounds, one per corner; OnRender measures and arranges them at label size and
        /// renders them into bitmaps.
        /// </summary>
        private NinePatchImage m_Splitter_Text_Ovl_tl;
        private NinePatchImage m_Splitter_Text_Ovl_tr;
        private NinePatchImage m_Splitter_Text_Ovl_bl;
        private NinePatchImage m_Splitter_Text_Ovl_br;


        private enum editStates { esNothing, esMoveLine, esPanning }

        /// <summary>
        /// Starts with no image, zoom 1, the divider centred and the modified view; the scale
        /// transform and parent are still null until Init runs.
        /// </summary>
        public PictureView()
        {
            m_ParentSizingControl = null;
            m_fZoom = 1.0;
            m_f1Zoom = 1.0;
            m_nDelta = 0;
            m_bZoomSliderMoved = false;
            m_ActualViewsize.Width = 0;
            m_ActualViewsize.Height = 0;
            m_OriginalImageBrush = null;
            m_ImageProcessorObject = null;
            m_DstImageBrush = null;
            m_TileFactor = 0.5;
            m_ViewMode = MainCommands.vm_modified;
            m_bIsNearLine = false;
            m_bOnScrollbar = false;

            m_EditState = editStates.esNothing;
        }

        /// <summary>
        /// Connects the view to its ScrollViewer and zoom control. The scale is set as a
        /// LayoutTransform, so the ScrollViewer measures the scaled size and its scrollbars follow
        /// the zoom. The resource lookups use direct casts, which throw if a resource has another
        /// type.
        /// </summary>
        public void Init(ScrollViewer ParentSizingControl, IZoomControl zoomControl)
        {
            m_ZoomControl = zoomControl;

            m_ParentSizingControl = ParentSizingControl;
            m_ViewMode = MainCommands.vm_modified;
            m_OutputEventListener = null;

            // Starting viewport size; HandleSetZoom, OnSizeChanged and OnScrollChanged refresh it
            // later.
            m_ActualViewsize = new Size(m_ParentSizingControl.ViewportWidth, m_ParentSizingControl.ViewportHeight);

            TransformGroup Transform = new TransformGroup();
            m_ScaleTransform = new ScaleTransform(m_fZoom, m_fZoom);
            Transform.Children.Add(m_ScaleTransform);
            this.LayoutTransform = Transform;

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

        public PO_ImageProcessorObject ImageProcessorObject()
        {
            return m_ImageProcessorObject;
        }

        public IOutputEventListener outputEventListener
        {
            set { m_OutputEventListener = value; }
        }

        public MainCommands GetViewMode()
        {
            return m_ViewMode;
        }

        /// <summary>
        /// Scrolls by one twentieth of the canvas Width or Height, which hold the image size in
        /// pixels; a 4000-pixel-wide image moves 200 per step. Moves happen only while the matching
        /// scrollbar is shown; zoom_fit is delegated to the zoom control and other commands are
        /// ignored.
        /// </summary>
        public void handleMoveCommand(MainCommands command, bool bDoInavlidateVisual = true)
        {
            switch (command)
            {
                case MainCommands.move_left:
                    if (m_ParentSizingControl.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                        m_ParentSizingControl.ScrollToHorizontalOffset(m_ParentSizingControl.HorizontalOffset - Width / 20);
                    break;
                case MainCommands.move_right:
                    if (m_ParentSizingControl.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                        m_ParentSizingControl.ScrollToHorizontalOffset(m_ParentSizingControl.HorizontalOffset + Width / 20);
                    break;
                case MainCommands.move_up:
                    if (m_ParentSizingControl.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                        m_ParentSizingControl.ScrollToVerticalOffset(m_ParentSizingControl.VerticalOffset - Height / 20);
                    break;
                case MainCommands.move_down:
                    if (m_ParentSizingControl.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                        m_ParentSizingControl.ScrollToVerticalOffset(m_ParentSizingControl.VerticalOffset + Height / 20);
                    break;
                case MainCommands.zoom_fit:
                    if(m_ZoomControl != null)
                        m_ZoomControl.ZoomToFit();


                    // Only zoom_fit redraws here; the scroll moves leave redrawing to the
                    // ScrollViewer.
                    if (bDoInavlidateVisual)
                        doInvalidateVisual();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clamps the divider fraction, so 1.3 becomes 1.0 and -0.2 becomes 0.0, and then moves the
        /// brush viewboxes to match.
        /// </summary>
        public void SetTileFactor(double fValue)
        {
            m_TileFactor = Math.Min(1.0, Math.Max(0.0, fValue));
            UpdateViewBoxes();
        }
        
        /// <summary>
        /// Choosing the current mode again does nothing; otherwise the mode is persisted as an
        /// integer under REG_VIEWMODENAME, the viewboxes are recomputed and the view redraws.
        /// </summary>
        public void SetViewMode(MainCommands command)
        {
            if (m_ViewMode == command)
                return;

            m_ViewMode = command;
            // store viewmode
            MainWindow.Instance.StoreInt(Globals.REG_VIEWMODENAME, (int)m_ViewMode);
            UpdateViewBoxes();
            doInvalidateVisual();
        }

        /// <summary>
        /// Releases the old brushes' bitmap sources first. A null or invalid processor leaves an
        /// empty view with zero size; a valid one gets both brushes built from its original and
        /// modified pictures, the canvas sized to the image and the zoom fitted with a 5% margin.
        /// </summary>
        public void setImageProcessor(PO_ImageProcessorObject imageProcessor)
        {
            // The original brush's source is cast directly, so a source of any other type throws
            // here.
            if (m_OriginalImageBrush != null && m_OriginalImageBrush.ImageSource != null)
            {
                ((ImageProcessorBitmapSource)m_OriginalImageBrush.ImageSource).DisposeBrush();
                ((ImageProcessorBitmapSource)m_OriginalImageBrush.ImageSource).DisposeImage();
                m_OriginalImageBrush.ImageSource = null;
                m_OriginalImageBrush = null;
            }

            // With true, DisposeDstImageBrush also nulls m_DstImageBrush, so a fresh brush is
            // created below.
            if (m_DstImageBrush != null && m_DstImageBrush.ImageSource != null)
            {
                DisposeDstImageBrush(true);
            }
            
            m_ImageProcessorObject = null;

            

            // With a zero image size UpdateZoomRanges returns at once, leaving the zoom range as
            // it was.
            if (imageProcessor == null || !imageProcessor.IsValid())
            {
                m_DstImageBrush = null;
                m_OriginalImageBrush = null;

                m_ImageSize = new Size(0.0, 0.0);
                UpdateZoomRanges();

                UpdateViewBoxes();
                InvalidateVisual();
                return;
            }

            m_ImageProcessorObject = imageProcessor;

            // The old brush survives the release above only if it had no image source; otherwise a
            // new one is made.
            if (m_OriginalImageBrush == null)
                m_OriginalImageBrush = new ImageBrush();

            m_OriginalImageBrush.ImageSource = new ImageProcessorBitmapSource(m_ImageProcessorObject, Globals.PictureIdOriginal);
            // Absolute units make the Viewbox rectangles set in UpdateViewBoxes pixel rectangles,
            // and no stretching or tiling is applied to them.
            m_OriginalImageBrush.ViewboxUnits = BrushMappingMode.Absolute;
            m_OriginalImageBrush.TileMode = TileMode.None;
            m_OriginalImageBrush.Stretch = Stretch.None;

            m_ImageSize = new Size(m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight());
            
            
            // Must follow the size update, since it divides the viewport size by the image size.
            UpdateZoomRanges();

            if (m_DstImageBrush == null)
                m_DstImageBrush = new ImageBrush();

            m_DstImageBrush.ImageSource = new ImageProcessorBitmapSource(m_ImageProcessorObject, Globals.PictureIdModified);
            m_DstImageBrush.ViewboxUnits = BrushMappingMode.Absolute;
            m_DstImageBrush.TileMode = TileMode.None;
            m_DstImageBrush.Stretch = Stretch.None;

            UpdateViewBoxes();
            // The canvas is as large as the image in pixels; the zoom comes only from the scale
            // transform.
            this.Width = m_ImageSize.Width;
            this.Height = m_ImageSize.Height;

            // Fits the whole image with a 5% margin: a 1000x800 viewport and a 4000x2000 image
            // give min(0.25, 0.4) * 0.95 = 0.2375.
            HandleZoomRectangle(new Point(0.0, 0.0), new Point(m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight()), 0.95);
            // Forces a full collection and waits for finalizers, so objects held by the replaced
            // bitmap sources are reclaimed before returning.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// The fit factor is the smaller of the two viewport-to-image ratios; a 1000x800 viewport
        /// and a 4000x2000 image give 0.25. The bounds reset to [0, 20], and the zoom control may
        /// change both by reference; without a control they stay at that range.
        /// </summary>
        private void UpdateZoomRanges()
        {
            // Avoids dividing by zero when no image is loaded.
            if (Math.Abs(m_ImageSize.Width) < 0.00001 || Math.Abs(m_ImageSize.Height) < 0.00001)
                return;

            double fFactor = Math.Min(m_ActualViewsize.Width / m_ImageSize.Width, m_ActualViewsize.Height / m_ImageSize.Height);

            m_MaxZoomFactor = 20.0;
            m_MinZoomFactor = 0.0;

            if(m_ZoomControl != null)
                m_ZoomControl.InitRange(fFactor, ref m_MinZoomFactor, ref m_MaxZoomFactor);
        }

        /// <summary>
        /// Rebuilds both brushes from the current processor using the picture ids given by the
        /// caller, then resizes the canvas and refits the zoom as setImageProcessor does; does
        /// nothing without a processor.
        /// </summary>
        public void updateImagesAndSize(int nPictureIdOriginal, int nPictureIdModified)
        {
            if (m_ImageProcessorObject == null)
                return;

            if (m_OriginalImageBrush == null)
                m_OriginalImageBrush = new ImageBrush();

            m_OriginalImageBrush.ImageSource = new ImageProcessorBitmapSource(m_ImageProcessorObject, nPictureIdOriginal);
            m_OriginalImageBrush.ViewboxUnits = BrushMappingMode.Absolute;
            m_OriginalImageBrush.TileMode = TileMode.None;
            m_OriginalImageBrush.Stretch = Stretch.None;

            m_ImageSize = new Size(m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight());

            UpdateZoomRanges();

            if (m_DstImageBrush == null)
                m_DstImageBrush = new ImageBrush();

            m_DstImageBrush.ImageSource = new ImageProcessorBitmapSource(m_ImageProcessorObject, nPictureIdModified);
            m_DstImageBrush.ViewboxUnits = BrushMappingMode.Absolute;
            m_DstImageBrush.TileMode = TileMode.None;
            m_DstImageBrush.Stretch = Stretch.None;

            UpdateViewBoxes();
            this.Width = m_ImageSize.Width;
            this.Height = m_ImageSize.Height;

            HandleZoomRectangle(new Point(0.0, 0.0), new Point(m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight()), 0.95);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Points the modified brush at the live or the modified picture and clears both zoom
        /// flags, so the next resize refits the image. With bUpdateSizeObjects false the viewboxes
        /// are kept, which assumes the picture's dimensions have not changed.
        /// </summary>
        public void updateModifiedImage(bool bUseLiveImage, bool bUpdateSizeObjects)
        {
            m_bZoomSliderMoved = false;
            m_nDelta = 0;

            if (m_DstImageBrush == null)
                m_DstImageBrush = new ImageBrush();

            // With false only the old source's brush is released; its image and the ImageBrush
            // itself stay for reuse.
            DisposeDstImageBrush(false);

            m_DstImageBrush.ImageSource = new ImageProcessorBitmapSource(m_ImageProcessorObject, bUseLiveImage ? Globals.PictureIdLive : Globals.PictureIdModified);

            if (bUpdateSizeObjects)
            {
                m_DstImageBrush.ViewboxUnits = BrushMappingMode.Absolute;
                m_DstImageBrush.TileMode = TileMode.None;
                m_DstImageBrush.Stretch = Stretch.None;
                UpdateViewBoxes();
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// With bDestroyImage false only the source's brush is released; with true the image is
        /// released too and m_DstImageBrush becomes null, so callers must create a new brush.
        /// Sources that are not ImageProcessorBitmapSource are skipped through the as cast.
        /// </summary>
        private void DisposeDstImageBrush(bool bDestroyImage)
        {
            if (m_DstImageBrush != null && m_DstImageBrush.ImageSource != null)
            {
                ImageProcessorBitmapSource pSrc = m_DstImageBrush.ImageSource as ImageProcessorBitmapSource;
                if (pSrc != null)
                {
                    pSrc.DisposeBrush();

                    if (bDestroyImage)
                    {
                        pSrc.DisposeImage();
                        pSrc = null;
                        m_DstImageBrush = null;
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the modified brush's picture, or null when that brush does not exist.
        /// </summary>
        public ImageSource Image()
        {
            if (m_DstImageBrush == null)
                return null;

            return m_DstImageBrush.ImageSource;
        }

        public double getImageWidth()
        {
            return m_ImageSize.Width;
        }

        /// <summary>
        /// Reciprocal of the zoom, used to keep overlays at a fixed on-screen size.
        /// </summary>
        public double getScaleFactor()
        {
            return m_f1Zoom;
        }
        public double getImageHeight()
        {
            return m_ImageSize.Height;
        }

        public void doInvalidateVisual()
        {
            InvalidateVisual();
        }

        public void doUpdateImagesAndSize(int nPictureIdOriginal, int nPictureIdModified)
        {
            updateImagesAndSize(nPictureIdOriginal, nPictureIdModified);
        }

        /// <summary>
        /// Re-reads the image size, resizes the canvas and refits the zoom, keeping the brushes and
        /// viewboxes; requires a loaded processor.
        /// </summary>
        public void ForceUpdateSize()
        {
            m_ImageSize = new Size(m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight());
            Width = m_ImageSize.Width;
            Height = m_ImageSize.Height;
            HandleZoomRectangle(new Point(0.0, 0.0), new Point(m_ImageSize.Width, m_ImageSize.Height), 0.95);
        }

        /// <summary>
        /// Sets each brush's Viewbox, in image pixels, to the part of the picture it shows. For a
        /// vertical split with factor 0.25 on 4000x3000, the original gets (0,0,1000,3000) and the
        /// modified (1000,0,3000,3000). Each Viewbox matches the rectangle OnRender fills with that
        /// brush and Stretch is None, so picture pixels line up with canvas units.
        /// </summary>
        private void UpdateViewBoxes()
        {
            // Nothing to update before both brushes exist.
            if (m_DstImageBrush == null || m_OriginalImageBrush == null)
                return;

            switch (m_ViewMode)
            {
                case MainCommands.vm_original:
                    m_DstImageBrush.Viewbox = new Rect(0.0, 0.0, m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight());
                    m_OriginalImageBrush.Viewbox = new Rect(0.0, 0.0, m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight());
                    break;
                case MainCommands.vm_modified:
                    m_DstImageBrush.Viewbox = new Rect(0.0, 0.0, m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight());
                    m_OriginalImageBrush.Viewbox = new Rect(0.0, 0.0, m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight());
                    break;
                case MainCommands.vm_horizontal:
                    m_OriginalImageBrush.Viewbox = new Rect(0.0, 0.0, m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight() * m_TileFactor);
                    m_DstImageBrush.Viewbox = new Rect(0.0, m_ImageProcessorObject.GetHeight() * m_TileFactor, m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight() - m_ImageProcessorObject.GetHeight() * m_TileFactor);
                    break;
                case MainCommands.vm_vertical:
                    m_OriginalImageBrush.Viewbox = new Rect(0.0, 0.0, m_ImageProcessorObject.GetWidth() * m_TileFactor, m_ImageProcessorObject.GetHeight());
                    m_DstImageBrush.Viewbox = new Rect(m_ImageProcessorObject.GetWidth() * m_TileFactor, 0.0, m_ImageProcessorObject.GetWidth() - m_ImageProcessorObject.GetWidth() * m_TileFactor, m_ImageProcessorObject.GetHeight());
                    break;
                default:
                    m_DstImageBrush.Viewbox = new Rect(0.0, 0.0, m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight());
                    m_OriginalImageBrush.Viewbox = new Rect(0.0, 0.0, m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight());
                    break;
            }
        }

        /// <summary>
        /// Draws the background at half opacity and the text at 60% opacity, centred on it; a 84x28
        /// background with 60x20 text puts the text 12 right and 4 down.
        /// </summary>
        protected void RenderText(DrawingContext dc, RenderTargetBitmap Background, Point Pos, Size BackgroundSize, FormattedText text)
        {
            dc.PushOpacity(0.5);
            dc.DrawImage(Background, new Rect(Pos, BackgroundSize));
            dc.Pop();

            dc.PushOpacity(0.6);
            dc.DrawText(text, new Point(Pos.X + (BackgroundSize.Width - text.Width) / 2, Pos.Y + (BackgroundSize.Height - text.Height) / 2));
            dc.Pop();
        }
        
        /// <summary>
        /// When an output listener is set it draws everything and this view adds nothing. Otherwise
        /// it builds labels 7 * getScaleFactor high so they keep the same screen size at any zoom,
        /// renders the corner backgrounds into frozen bitmaps and draws the pictures, divider and
        /// labels for the view mode.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (m_OutputEventListener != null)
            {
                m_OutputEventListener.OnRender(dc, RenderSize);
                return;
            }

            // Nothing is drawn without an original brush and a nonzero image size.
            if (m_OriginalImageBrush != null && m_ImageSize.Width > 0.0 && m_ImageSize.Height > 0.0)
            {
                string sLangID = null;
                if (AshLangManager.CurrentLanguage != null)
                    sLangID = AshLangManager.CurrentLanguage.FullID;

                // At zoom 0.5 the scale factor is 2, so labels are 14 canvas units high and show 7
                // units high.
                FormattedText textOri = Photooptimizer.classes.utils.common.createTextObject(Lang._("Photooptimizer.PictureView.Original", "Original"), 7.0 * getScaleFactor());
                FormattedText textMod = Photooptimizer.classes.utils.common.createTextObject(Lang._("Photooptimizer.PictureView.Optimized", "Optimized"), 7.0 * getScaleFactor());
                FormattedText textModified = Photooptimizer.classes.utils.common.createTextObject(Lang._("Photooptimizer.PictureView.Modified", "Modified"), 7.0 * getScaleFactor());

                textOri.SetForegroundBrush(Brushes.White);
                textMod.SetForegroundBrush(Brushes.White);

                // The background is 1.4 times the larger label in each direction; labels of 50x10
                // and 60x12 give 84x16.8.
                Size sizeBG = new Size(Math.Max(textOri.Width, textMod.Width) * 1.4, Math.Max(textOri.Height, textMod.Height) * 1.4);
                RenderTargetBitmap backgroundOri = null;
                RenderTargetBitmap backgroundMod = null;
                RenderTargetBitmap backgroundMod2 = null;

                // A RenderTargetBitmap needs at least one pixel each way and the casts truncate,
                // so below 1 no backgrounds are made and every label draw below checks the same
                // condition.
                if (sizeBG.Height >= 1.0 && sizeBG.Width >= 1.0)
                {
                    // At 96 dpi one bitmap pixel is one canvas unit. Measure and Arrange give the
                    // nine-patch its size before it is rendered outside the visual tree.
                    backgroundOri = new RenderTargetBitmap((int)sizeBG.Width, (int)sizeBG.Height, 96, 96, PixelFormats.Pbgra32);
                    m_Splitter_Text_Ovl_tl.Measure(sizeBG);
                    m_Splitter_Text_Ovl_tl.Arrange(new Rect(new Point(0.0, 0.0), sizeBG));
                    backgroundOri.Render(m_Splitter_Text_Ovl_tl);
                    // Freezing makes the bitmap unchangeable, so WPF need not track it for changes
                    // while drawing.
                    backgroundOri.Freeze();

                    backgroundMod = new RenderTargetBitmap((int)sizeBG.Width, (int)sizeBG.Height, 96, 96, PixelFormats.Pbgra32);
                    m_Splitter_Text_Ovl_tr.Measure(sizeBG);
                    m_Splitter_Text_Ovl_tr.Arrange(new Rect(new Point(0.0, 0.0), sizeBG));
                    backgroundMod.Render(m_Splitter_Text_Ovl_tr);
                    backgroundMod.Freeze();

                    RenderTargetBitmap backgroundOri2 = new RenderTargetBitmap((int)sizeBG.Width, (int)sizeBG.Height, 96, 96, PixelFormats.Pbgra32);
                    m_Splitter_Text_Ovl_bl.Measure(sizeBG);
                    m_Splitter_Text_Ovl_bl.Arrange(new Rect(new Point(0.0, 0.0), sizeBG));
                    backgroundOri2.Render(m_Splitter_Text_Ovl_bl);
                    backgroundOri2.Freeze();

                    backgroundMod2 = new RenderTargetBitmap((int)sizeBG.Width, (int)sizeBG.Height, 96, 96, PixelFormats.Pbgra32);
                    m_Splitter_Text_Ovl_br.Measure(sizeBG);
                    m_Splitter_Text_Ovl_br.Arrange(new Rect(new Point(0.0, 0.0), sizeBG));
                    backgroundMod2.Render(m_Splitter_Text_Ovl_br);
                    backgroundMod2.Freeze();
                }

                switch (m_ViewMode)
                {

                    case MainCommands.vm_original:
                        // The single-mode label sits in the bottom-right corner of the image.
                        dc.DrawRectangle(m_OriginalImageBrush, null, new Rect(0.0, 0.0, m_ImageSize.Width, m_ImageSize.Height));

                        if (textOri != null && sizeBG.Height >= 1.0 && sizeBG.Width >= 1.0)
                            RenderText(dc, backgroundOri, new Point(m_ImageSize.Width - sizeBG.Width, m_ImageSize.Height - sizeBG.Height), sizeBG, textOri);

                        break;
                    case MainCommands.vm_modified:
                        dc.DrawRectangle(m_DstImageBrush, null, new Rect(0.0, 0.0, m_ImageSize.Width, m_ImageSize.Height));

                        if (textMod != null && sizeBG.Height >= 1.0 && sizeBG.Width >= 1.0)
                            RenderText(dc, backgroundOri, new Point(m_ImageSize.Width - sizeBG.Width, m_ImageSize.Height - sizeBG.Height), sizeBG, textMod);
                        break;
                    case MainCommands.vm_vertical:
                        // In the vertical split the divider is an x position. Example: a tile
                        // factor of 0.5 on a 3000-wide image puts it at 3000 * 0.5 = 1500.
                        double dividerX = m_TileFactor * m_ImageSize.Width;
                        // The original fills the part left of the divider and the edited picture
                        // the rest.
                        dc.DrawRectangle(m_OriginalImageBrush, null, new Rect(0.0, 0.0, dividerX, m_ImageSize.Height));
                        dc.DrawRectangle(m_DstImageBrush, null, new Rect(dividerX, 0.0, m_ImageSize.Width - dividerX, m_ImageSize.Height));

                        if (m_Splitter_Vert != null)
                        {
                            // The bar spans the full image height; its offset and width come from
                            // the drawing's own Rect, scaled so it keeps its screen size.
                            dc.DrawImage(m_Splitter_Vert.ImageSource, new Rect(dividerX + m_Splitter_Vert.Rect.X * getScaleFactor(), 0.0, m_Splitter_Vert.Rect.Width * getScaleFactor(), m_ImageSize.Height));
                            // The two arrows sit 4 screen units to either side of the divider and
                            // 2 below the top edge.
                            dc.DrawImage(m_Splitter_Arrow_v1.ImageSource, new Rect(dividerX - (4.0 + m_Splitter_Arrow_v1.Rect.Width) * getScaleFactor(), 2.0*getScaleFactor(), m_Splitter_Arrow_v1.Rect.Width* getScaleFactor(), m_Splitter_Arrow_v1.Rect.Height * getScaleFactor()));
                            dc.DrawImage(m_Splitter_Arrow_v2.ImageSource, new Rect(dividerX + 4.0 * getScaleFactor(), 2.0 * getScaleFactor(), m_Splitter_Arrow_v2.Rect.Width * getScaleFactor(), m_Splitter_Arrow_v2.Rect.Height * getScaleFactor()));
                        }
                        else
                        {
                            // Without bar artwork a line one screen unit wide marks the divider.
                            Pen pen = new Pen(Brushes.White, 1.0 * getScaleFactor());
                            dc.DrawLine(pen, new Point(dividerX, 0.0), new Point(dividerX, m_ImageSize.Height));
                        }

                        if (textOri != null && sizeBG.Height >= 1.0 && sizeBG.Width >= 1.0)
                            RenderText(dc, backgroundOri, new Point(dividerX - 2.0 * getScaleFactor() - sizeBG.Width, m_ImageSize.Height - sizeBG.Height), sizeBG, textOri);

                        if (textMod != null && sizeBG.Height >= 1.0 && sizeBG.Width >= 1.0)
                            RenderText(dc, backgroundMod, new Point(dividerX + 2.0 * getScaleFactor(), m_ImageSize.Height - sizeBG.Height), sizeBG, textMod);
                        break;
                    case MainCommands.vm_horizontal:
                        // In the horizontal split the divider is a y position. The original fills
                        // the part above it and the edited image the part below.
                        double dividerY = m_TileFactor * m_ImageSize.Height;
                        dc.DrawRectangle(m_OriginalImageBrush, null, new Rect(0.0, 0.0, m_ImageSize.Width, dividerY));
                        dc.DrawRectangle(m_DstImageBrush, null, new Rect(0.0, dividerY, m_ImageSize.Width, m_ImageSize.Height - dividerY));

                        if (m_Splitter_Horz != null)
                        {
                            // The bar spans the full image width; its vertical offset and height
                            // come from the drawing's Rect, scaled to screen size.
                            dc.DrawImage(m_Splitter_Horz.ImageSource, new Rect(0.0, dividerY + m_Splitter_Horz.Rect.Y * getScaleFactor(), m_ImageSize.Width, m_Splitter_Horz.Rect.Height * getScaleFactor()));
                            dc.DrawImage(m_Splitter_Arrow_h1.ImageSource, new Rect(m_ImageSize.Width - (2.0 + m_Splitter_Arrow_h1.Rect.Width) * getScaleFactor(), dividerY - (4.0 + m_Splitter_Arrow_h1.Rect.Height) * getScaleFactor(), m_Splitter_Arrow_h1.Rect.Width * getScaleFactor(), m_Splitter_Arrow_h1.Rect.Height * getScaleFactor()));
                            dc.DrawImage(m_Splitter_Arrow_h2.ImageSource, new Rect(m_ImageSize.Width - (2.0 + m_Splitter_Arrow_h1.Rect.Width) * getScaleFactor(), dividerY + 4.0 * getScaleFactor(), m_Splitter_Arrow_h2.Rect.Width * getScaleFactor(), m_Splitter_Arrow_h2.Rect.Height * getScaleFactor()));
                        }
                        else
                        {
                            Pen pen = new Pen(Brushes.White, 1.0 * getScaleFactor());
                            dc.DrawLine(pen, new Point(0.0, dividerY), new Point(m_ImageSize.Width, dividerY));
                        }

                        // Both labels sit at the left edge, the original just above the divider
                        // and the modified just below.
                        if (textOri != null && sizeBG.Height >= 1.0 && sizeBG.Width >= 1.0)
                            RenderText(dc, backgroundMod, new Point(0.0, dividerY - 4.0 - sizeBG.Height), sizeBG, textOri);

                        if (textMod != null && sizeBG.Height >= 1.0 && sizeBG.Width >= 1.0)
                            RenderText(dc, backgroundMod2, new Point(0.0, dividerY + 2.0), sizeBG, textMod);
                        break;
                }
            }
        }

        /// <summary>
        /// Treats magnitudes below 0.00001 as zero.
        /// </summary>
        private bool IsNearNull(double fValue)
        {
            return Math.Abs(fValue) < 0.00001;
        }

        /// <summary>
        /// Zooms so the rectangle point1..point2, in canvas units, fills the viewport times
        /// fFactor, then scrolls to centre it; a rectangle with zero width or height is ignored.
        /// With a 1000-wide viewport, rect 0..4000 and factor 0.95, zoom is 0.2375, the visible
        /// width about 4210.5, dxx about 105.3 and the offset about -25, which the ScrollViewer
        /// limits to its valid range.
        /// </summary>
        public void HandleZoomRectangle(Point point1, Point point2, double fFactor)
        {
            if (Math.Abs(point2.X - point1.X) < 0.00001)
                return;

            if (Math.Abs(point2.Y - point1.Y) < 0.00001)
                return;

            double dZoomX = m_ActualViewsize.Width / (point2.X - point1.X);
            double dZoomy = m_ActualViewsize.Height / (point2.Y - point1.Y);
            HandleSetZoom(Math.Min(dZoomX, dZoomy) * fFactor);

            // Layout must run so the extent reflects the new transform before it is read below.
            m_ParentSizingControl.UpdateLayout();

            // Extent over actual size is the scale now in effect, which may differ from the
            // request after clamping.
            double fWidthFactor = m_ParentSizingControl.ExtentWidth / ActualWidth;
            double fHeightFactor = m_ParentSizingControl.ExtentHeight / ActualHeight;

            // Stops before dividing by a zero scale.
            if (IsNearNull(fWidthFactor) || IsNearNull(fHeightFactor))
                return;

            double dxx = (m_ParentSizingControl.ViewportWidth / fWidthFactor - (point2.X - point1.X)) / 2;
            double dyy = (m_ParentSizingControl.ViewportHeight / fHeightFactor - (point2.Y - point1.Y)) / 2;

            m_ParentSizingControl.ScrollToHorizontalOffset((point1.X - dxx) * fWidthFactor);
            m_ParentSizingControl.ScrollToVerticalOffset((point1.Y - dyy) * fHeightFactor);

        }

        /// <summary>
        /// The value is multiplied by 0.95 because HandleSetZoom reports the zoom divided by 0.95,
        /// so a control value of 1.0 means the same 95% margin used by fitting. Zooms around the
        /// viewport centre and sets the flag that stops resizes from refitting.
        /// </summary>
        public void SetZoomExternal(double fValue)
        {
            m_bZoomSliderMoved = true;
            HandleZoomDeltaOnMidOfControl(fValue * 0.95);
        }

        /// <summary>
        /// Clamps the requested zoom, so 25 becomes 20. A zero result returns before the inverse
        /// and transform are touched, avoiding division by zero.
        /// </summary>
        private void HandleSetZoom(double fFactor)
        {
            m_fZoom = Math.Max(m_MinZoomFactor, Math.Min(fFactor, m_MaxZoomFactor));

            if (Math.Abs(m_fZoom) < 0.00001)
                return;

            m_f1Zoom = 1.0 / m_fZoom;
            m_ScaleTransform.ScaleX = m_fZoom;
            m_ScaleTransform.ScaleY = m_fZoom;

            // The viewport may have changed as scrollbars appeared or vanished with the new scale.
            m_ActualViewsize = new Size(m_ParentSizingControl.ViewportWidth, m_ParentSizingControl.ViewportHeight);

            // Reports the zoom to the control in its 95%-based units.
            if(m_ZoomControl != null)
                m_ZoomControl.SetValue(m_fZoom / 0.95);
        }

        /// <summary>
        /// Keeps the canvas point under the viewport centre in place: it maps the centre to canvas
        /// units, zooms, lays out, maps that canvas point back and scrolls by the difference.
        /// Shifts of 1 unit or less are ignored, and offsets never go below 0.
        /// </summary>
        private void HandleZoomDeltaOnMidOfControl(double fNewZoom)
        {
            double x = m_ParentSizingControl.ViewportWidth / 2.0;
            double y = m_ParentSizingControl.ViewportHeight / 2.0;
            Point centerPos = m_ParentSizingControl.TranslatePoint(new Point(x, y), this);

            HandleSetZoom(fNewZoom);

            m_ParentSizingControl.UpdateLayout();
            Point newCenterPos = this.TranslatePoint(new Point(centerPos.X, centerPos.Y), m_ParentSizingControl);

            double deltax = newCenterPos.X - x;
            double deltay = newCenterPos.Y - y;

            if (Math.Abs(deltax) > 1.0)
            {
                double newOffset = Math.Max(0, m_ParentSizingControl.HorizontalOffset + deltax);
                m_ParentSizingControl.ScrollToHorizontalOffset(newOffset);
            }
            if (Math.Abs(deltay) > 1.0)
            {
                double newOffset = Math.Max(0, m_ParentSizingControl.VerticalOffset + deltay);
                m_ParentSizingControl.ScrollToVerticalOffset(newOffset);
            }
        }

        /// <summary>
        /// Keeps the canvas point under the pointer fixed. The pointer's canvas position is read
        /// before and after the zoom; the drift in canvas units times the new zoom is the scroll
        /// correction, so a drift of -10 at zoom 2 raises the offset by 20.
        /// </summary>
        private void HandleZoomDeltaOnMousePos(double fDelta, MouseWheelEventArgs e)
        {
            Point mousePos = e.GetPosition(this);
            HandleSetZoom(m_fZoom * fDelta);

            m_ParentSizingControl.UpdateLayout();
            Point newMousePos = e.GetPosition(this);

            double deltax = newMousePos.X - mousePos.X;
            double deltay = newMousePos.Y - mousePos.Y;

            if (Math.Abs(deltax) > 1.0)
            {
                double newOffset = Math.Max(0, m_ParentSizingControl.HorizontalOffset - deltax * m_fZoom);
                m_ParentSizingControl.ScrollToHorizontalOffset(newOffset);
            }
            if (Math.Abs(deltay) > 1.0)
            {
                double newOffset = Math.Max(0, m_ParentSizingControl.VerticalOffset - deltay * m_fZoom);
                m_ParentSizingControl.ScrollToVerticalOffset(newOffset);
            }
        }

        /// <summary>
        /// Stores the new size as the viewport and refits the image, but only while an image is
        /// loaded and neither Ctrl+wheel nor the zoom control has zoomed since the last
        /// updateModifiedImage.
        /// </summary>
        public void OnSizeChanged(SizeChangedEventArgs e)
        {
            if (m_ParentSizingControl == null)
                return;

            m_ActualViewsize = e.NewSize;

            if (m_ImageProcessorObject != null && m_nDelta == 0 && !m_bZoomSliderMoved)
            {
                Width = m_ImageProcessorObject.GetWidth();
                Height = m_ImageProcessorObject.GetHeight();
                HandleZoomRectangle(new Point(0.0, 0.0), new Point(m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight()), 0.95);
                UpdateZoomRanges();
            }
        }

        /// <summary>
        /// Keeps the viewport size current, since scrollbars showing or hiding change it.
        /// </summary>
        public void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            m_ActualViewsize = new Size(e.ViewportWidth, e.ViewportHeight);
        }
        /// <summary>
        /// Virtual so derived views can change how capture is taken and released.
        /// </summary>
        public virtual void HandleCaptureMouse()
        {
            CaptureMouse();
        }

        public virtual void HandleReleaseMouse()
        {
            if (IsMouseCaptured)
                ReleaseMouseCapture();
        }
        
        

        /// <summary>
        /// With no image no drag starts. In single modes any press outside the scrollbar band
        /// starts a captured pan. In split modes a press near the divider starts a divider drag,
        /// which takes no capture, and any other press outside the band starts a pan.
        /// </summary>
        public void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_MouseDownPoint = e.GetPosition(MainWindow.Instance);
            if (m_ImageProcessorObject == null)
            {
                m_EditState = editStates.esNothing;
                doInvalidateVisual();
                return;
            }
            if (m_ViewMode < MainCommands.vm_horizontal && !m_bOnScrollbar)
            {
                m_EditState = editStates.esPanning;
                
                HandleCaptureMouse();
                m_ScrollStartX = m_ParentSizingControl.HorizontalOffset;
                m_ScrollStartY = m_ParentSizingControl.VerticalOffset;
                doInvalidateVisual();
                return;
            }

            if (m_bIsNearLine)
                m_EditState = editStates.esMoveLine;
            else if (!m_bOnScrollbar)
            {
                m_EditState = editStates.esPanning;
                HandleCaptureMouse();
            }

            // Only a pan needs the starting offsets; a divider drag works from the pointer
            // position alone.
            if (m_EditState == editStates.esPanning)
            {
                m_ScrollStartX = m_ParentSizingControl.HorizontalOffset;
                m_ScrollStartY = m_ParentSizingControl.VerticalOffset;
            }

            doInvalidateVisual();
        }
        /// <summary>
        /// Ends any drag and releases capture if it was taken.
        /// </summary>
        public void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            HandleReleaseMouse();
            m_EditState = editStates.esNothing;

            doInvalidateVisual();
        }

        /// <summary>
        /// Panning adds the pointer travel to the starting offsets, so dragging 30 units left
        /// scrolls 30 to the right. In split modes the pointer either drags the divider or, with no
        /// drag, updates the hover state and cursor.
        /// </summary>
        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_ImageProcessorObject == null)
            {
                m_bIsNearLine = false;
                m_bOnScrollbar = false;
                doInvalidateVisual();
                return;
            }
            if (m_EditState == editStates.esPanning)
            {
                Point newPoint = e.GetPosition(MainWindow.Instance);
                m_ParentSizingControl.ScrollToHorizontalOffset(m_ScrollStartX + m_MouseDownPoint.X - newPoint.X);
                m_ParentSizingControl.ScrollToVerticalOffset(m_ScrollStartY + m_MouseDownPoint.Y - newPoint.Y);
                return;
            }
            // Single modes have no divider to hover or drag.
            if (m_ViewMode < MainCommands.vm_horizontal)
                return;

            Point mousePointCanvasCoord = e.GetPosition(this);
            if (m_EditState == editStates.esMoveLine)
            {
                // The fraction is the pointer position over the image size, clamped; x = 1200 on a
                // 4000-wide image gives 0.3.
                if (m_ViewMode == MainCommands.vm_vertical)
                    m_TileFactor = Math.Min(1.0, Math.Max(0.0, mousePointCanvasCoord.X / m_ImageProcessorObject.GetWidth()));
                else
                    m_TileFactor = Math.Min(1.0, Math.Max(0.0, mousePointCanvasCoord.Y / m_ImageProcessorObject.GetHeight()));

                UpdateViewBoxes();
                doInvalidateVisual();
            }
            else
            {
                Point mousePointControlCoord = e.GetPosition(m_ParentSizingControl);
                // Treats the outer 20 units of the viewport as the scrollbar area.
                m_bOnScrollbar = mousePointControlCoord.X > (m_ActualViewsize.Width - 20) || mousePointControlCoord.Y > (m_ActualViewsize.Height - 20);
                if (m_ViewMode == MainCommands.vm_vertical)
                {
                    double posX = m_TileFactor * m_ImageProcessorObject.GetWidth();
                    // The 5-unit threshold is in screen units, so in canvas units it grows as the
                    // zoom shrinks: at zoom 0.25 it is 20.
                    m_bIsNearLine = Math.Abs(posX - mousePointCanvasCoord.X) < 5.0 * getScaleFactor();
                    Cursor = m_bIsNearLine ? Cursors.SizeWE : Cursors.Arrow;

                }
                else
                {
                    double posY = m_TileFactor * m_ImageProcessorObject.GetHeight();
                    m_bIsNearLine = Math.Abs(posY - mousePointCanvasCoord.Y) < 5.0 * getScaleFactor();
                    Cursor = m_bIsNearLine ? Cursors.SizeNS : Cursors.Arrow;
                }

                doInvalidateVisual();
            }
        }

        /// <summary>
        /// Ctrl+Shift does nothing. A stored setting can invert the wheel direction; Shift then
        /// scrolls sideways, Ctrl zooms around the pointer and a plain wheel scrolls vertically.
        /// The event is marked handled so handlers later on the route that skip handled events
        /// don't also scroll.
        /// </summary>
        public void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            bool bIsShiftDown = (Keyboard.Modifiers & ModifierKeys.Shift) > 0;
            bool bIsCtrlDown = (Keyboard.Modifiers & ModifierKeys.Control) > 0;

            if (bIsCtrlDown && bIsShiftDown)
                return;

            int bInverseMouseWheel = MainWindow.Instance.LoadInt(Globals.REG_INVERTMOUSEWHEEL, 0);
            bool bIsDown = e.Delta < 0;

            if (bInverseMouseWheel != 0)
                bIsDown = !bIsDown;

            if (bIsShiftDown)
            {
                handleMoveCommand(bIsDown ? MainCommands.move_right : MainCommands.move_left, true);
            }
            else if (bIsCtrlDown)
            {
                // Any Ctrl+wheel zoom blocks the automatic refit in OnSizeChanged.
                m_nDelta++;
                // The steps are not exact inverses: one 1.2 step followed by one 0.8 step leaves
                // 0.96 of the zoom.
                HandleZoomDeltaOnMousePos(bIsDown ? 0.8 : 1.2, e);
            }
            else
            {
                handleMoveCommand(bIsDown ? MainCommands.move_down : MainCommands.move_up, true);
            }

            e.Handled = true;
        }
    }
}

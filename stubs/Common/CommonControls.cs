// Stands in for the outside library `Common`: its XAML controls NinePatchImage, ImageButton, HoverImage and MetroStyleProgressIndicator.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace Common
{
    /// <summary>Draws ImageSource stretched to its size, keeping the borders given by ScaleSizes unscaled (9-slice).</summary>
    public class NinePatchImage : FrameworkElement
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(NinePatchImage),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty ScaleSizesProperty = DependencyProperty.Register("ScaleSizes", typeof(Thickness), typeof(NinePatchImage),
            new FrameworkPropertyMetadata(new Thickness(0), FrameworkPropertyMetadataOptions.AffectsRender));

        public ImageSource ImageSource { get { return (ImageSource)GetValue(ImageSourceProperty); } set { SetValue(ImageSourceProperty, value); } }
        public Thickness ScaleSizes { get { return (Thickness)GetValue(ScaleSizesProperty); } set { SetValue(ScaleSizesProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            return ImageSize(ImageSource, availableSize);
        }

        internal static Size ImageSize(ImageSource img, Size available)
        {
            if (img == null) return new Size(0, 0);
            return new Size(Math.Min(img.Width, available.Width), Math.Min(img.Height, available.Height));
        }

        protected override void OnRender(DrawingContext dc)
        {
            ImageSource img = ImageSource;
            double w = ActualWidth, h = ActualHeight;
            if (img == null || w <= 0 || h <= 0) return;
            double iw = img.Width, ih = img.Height;
            Thickness s = ScaleSizes;
            // Borders never take more than the image or the target has.
            double l = Math.Min(s.Left, Math.Min(iw, w) / 2), r = Math.Min(s.Right, Math.Min(iw, w) / 2);
            double t = Math.Min(s.Top, Math.Min(ih, h) / 2), b = Math.Min(s.Bottom, Math.Min(ih, h) / 2);
            double[] sx = { 0, l, iw - r, iw }, sy = { 0, t, ih - b, ih };
            double[] dx = { 0, l, w - r, w }, dy = { 0, t, h - b, h };
            for (int row = 0; row < 3; row++)
                for (int col = 0; col < 3; col++)
                {
                    Rect src = new Rect(sx[col], sy[row], sx[col + 1] - sx[col], sy[row + 1] - sy[row]);
                    Rect dst = new Rect(dx[col], dy[row], dx[col + 1] - dx[col], dy[row + 1] - dy[row]);
                    if (src.Width <= 0 || src.Height <= 0 || dst.Width <= 0 || dst.Height <= 0) continue;
                    ImageBrush brush = new ImageBrush(img) { Viewbox = src, ViewboxUnits = BrushMappingMode.Absolute, Stretch = Stretch.Fill };
                    dc.DrawRectangle(brush, null, dst);
                }
        }
    }

    /// <summary>A button drawn from its normal, hover and click images; raises Pressed and Click when clicked.</summary>
    public class ImageButton : ButtonBase
    {
        public static readonly DependencyProperty NormalImageSourceProperty = Register("NormalImageSource");
        public static readonly DependencyProperty HoverImageSourceProperty = Register("HoverImageSource");
        public static readonly DependencyProperty ClickImageSourceProperty = Register("ClickImageSource");

        static DependencyProperty Register(string name)
        {
            return DependencyProperty.Register(name, typeof(ImageSource), typeof(ImageButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));
        }

        static ImageButton()
        {
            IsPressedProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
            IsMouseOverProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public ImageButton()
        {
            Cursor = System.Windows.Input.Cursors.Hand;
        }

        public ImageSource NormalImageSource { get { return (ImageSource)GetValue(NormalImageSourceProperty); } set { SetValue(NormalImageSourceProperty, value); } }
        public ImageSource HoverImageSource { get { return (ImageSource)GetValue(HoverImageSourceProperty); } set { SetValue(HoverImageSourceProperty, value); } }
        public ImageSource ClickImageSource { get { return (ImageSource)GetValue(ClickImageSourceProperty); } set { SetValue(ClickImageSourceProperty, value); } }

        public event EventHandler Pressed;

        protected override void OnClick()
        {
            Pressed?.Invoke(this, EventArgs.Empty);
            base.OnClick();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (NormalImageSource == null) return new Size(Math.Min(16, constraint.Width), Math.Min(16, constraint.Height));
            return NinePatchImage.ImageSize(NormalImageSource, constraint);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return arrangeBounds;
        }

        protected override void OnRender(DrawingContext dc)
        {
            Rect rect = new Rect(0, 0, ActualWidth, ActualHeight);
            ImageSource img = IsPressed ? (ClickImageSource ?? HoverImageSource) : IsMouseOver ? HoverImageSource : null;
            img = img ?? NormalImageSource;
            if (img != null)
            {
                dc.DrawRectangle(Brushes.Transparent, null, rect);
                dc.DrawImage(img, rect);
            }
            else
            {
                // Without images the button shows a plain frame so it can still be seen and clicked.
                byte a = (byte)(IsPressed ? 0x90 : IsMouseOver ? 0x60 : 0x30);
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb(a, 0x80, 0x80, 0x80)), new Pen(Brushes.Gray, 1), rect, 3, 3);
            }
        }
    }

    /// <summary>A hit area that lights up while the mouse is over it.</summary>
    public class HoverImage : FrameworkElement
    {
        static HoverImage()
        {
            IsMouseOverProperty.OverrideMetadata(typeof(HoverImage), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        protected override void OnRender(DrawingContext dc)
        {
            Rect rect = new Rect(0, 0, ActualWidth, ActualHeight);
            dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb((byte)(IsMouseOver ? 0x70 : 0x30), 0x80, 0x80, 0x80)), null, rect, 3, 3);
        }
    }

    /// <summary>An indeterminate busy indicator: dots running across its width while it is visible.</summary>
    public class MetroStyleProgressIndicator : FrameworkElement
    {
        const int DotCount = 5;
        const double DotSize = 6, CycleSeconds = 2.5;
        readonly DispatcherTimer m_timer;
        DateTime m_start = DateTime.Now;

        public MetroStyleProgressIndicator()
        {
            m_timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(30) };
            m_timer.Tick += (s, e) => InvalidateVisual();
            IsVisibleChanged += (s, e) =>
            {
                if (IsVisible) { m_start = DateTime.Now; m_timer.Start(); }
                else m_timer.Stop();
            };
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(double.IsInfinity(availableSize.Width) ? 300 : Math.Min(300, availableSize.Width), Math.Min(DotSize * 2, availableSize.Height));
        }

        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth;
            if (w <= 0) return;
            double t = (DateTime.Now - m_start).TotalSeconds % CycleSeconds / CycleSeconds;
            double y = ActualHeight / 2;
            for (int i = 0; i < DotCount; i++)
            {
                // Each dot starts a little later, moves fast at the edges and slowly in the middle.
                double p = t * 1.6 - i * 0.08;
                if (p < 0 || p > 1) continue;
                double eased = 0.5 + Math.Pow(2 * p - 1, 3) / 2;
                dc.DrawEllipse(Brushes.SteelBlue, null, new Point(eased * w, y), DotSize / 2, DotSize / 2);
            }
        }
    }
}

/*
 * Draws a grid of evenly spaced lines over its own area. NumberOfRows and NumberOfColumns split
 * the height and width into equal bands, and a line is drawn at each inner boundary, with none at
 * the outer edges. All four dependency properties route changes to one callback that invalidates
 * the visual, so OnRender runs again with the new values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Photooptimizer.printing.classes
{
    class GridlinesControl : UserControl
    {
        public static readonly DependencyProperty NumberOfRowsProperty =
    DependencyProperty.Register("NumberOfRows", typeof(int), typeof(GridlinesControl),
    new PropertyMetadata(
      1, new PropertyChangedCallback(OnDependencyChanged)));

        public static readonly DependencyProperty NumberOfColumnsProperty =
            DependencyProperty.Register("NumberOfColumns", typeof(int), typeof(GridlinesControl),
            new PropertyMetadata(
              1, new PropertyChangedCallback(OnDependencyChanged)));

        public static readonly DependencyProperty LineBrushProperty =
DependencyProperty.Register("LineBrush", typeof(Brush), typeof(GridlinesControl),
new PropertyMetadata(
  new SolidColorBrush(Colors.Black), new PropertyChangedCallback(OnDependencyChanged)));

        public static readonly DependencyProperty LineThicknessProperty =
            DependencyProperty.Register("LineThickness", typeof(double), typeof(GridlinesControl),
            new PropertyMetadata(
              1.0, new PropertyChangedCallback(OnDependencyChanged)));

        /// <summary>
        /// Casts d to GridlinesControl, so this callback is only valid for the properties
        /// registered on that type.
        /// </summary>
        public static void OnDependencyChanged(DependencyObject d,
DependencyPropertyChangedEventArgs e)
        {

            ((GridlinesControl)d).InvalidateVisual();
        }

        public GridlinesControl()
        {

        }

        public double LineThickness
        {
            get
            {
                return (double)GetValue(LineThicknessProperty);
            }
            set
            {
                SetValue(LineThicknessProperty, value);
            }
        }

        public Brush LineBrush
        {
            get
            {
                return (Brush)GetValue(LineBrushProperty);
            }
            set
            {
                SetValue(LineBrushProperty, value);
            }
        }

        public int NumberOfRows
        {
            get
            {
                return (int)GetValue(NumberOfRowsProperty);
            }
            set
            {
                SetValue(NumberOfRowsProperty, value);
            }
        }

        public int NumberOfColumns
        {
            get
            {
                return (int)GetValue(NumberOfColumnsProperty);
            }
            set
            {
                SetValue(NumberOfColumnsProperty, value);
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            

            // Rows and columns are read once per render, and a value of 1 or less draws no line in
            // that direction because the loops run count - 1 times.
            int rows = NumberOfRows;
            int cols = NumberOfColumns;

            double height = this.ActualHeight;
            double width = this.ActualWidth;

            // The guidelines are pushed before any line is drawn so that WPF snaps the lines that
            // follow to device pixels, which keeps thin lines sharp.
            GuidelineSet gridGuidelines = new GuidelineSet();

            for (int i = 0; i < rows - 1; i++)
            {
                gridGuidelines.GuidelinesX.Add((i + 1) * (height / rows));
            }
            for (int i = 0; i < cols - 1; i++)
            {
                gridGuidelines.GuidelinesY.Add((i + 1) * (width / cols));
            }

            dc.PushGuidelineSet(gridGuidelines);
            
            Pen p = new Pen(LineBrush, LineThickness);

            // Example: with height 300 and 3 rows, lines are drawn at y = 100 and y = 200, each
            // across the full width.
            for (int i = 0; i < rows - 1; i++)
            {
                double pos = (i+1) * (height/rows);

                dc.DrawLine(p, new Point(0, pos), new Point(width, pos));
            }
            // Vertical lines follow the same rule on the width, so width 400 and 4 columns gives
            // lines at x = 100, 200 and 300.
            for (int i = 0; i < cols - 1; i++)
            {
                double pos = (i + 1) * (width / cols);
                dc.DrawLine(p, new Point(pos, 0), new Point(pos, height));
            }
        }
    }
}

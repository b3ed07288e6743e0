using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Photooptimizer.classes;
using Photooptimizer.Dialogs;

namespace Photooptimizer.Controls
{
  /// <summary>
  /// The progress ring of a batch run. After an auto-optimise batch it shows the batch feedback, if the settings
  /// ask for it.
  /// </summary>
  public partial class CircleProgressBar : UserControl
  {
    // The ring's drawing is 160 x 160; its centre line lies at (160 - 10) / 2.
    private const double CENTER = 80;
    private const double RADIUS = 75;
    private int m_nSelectedImageCount;
    private bool m_bFeedbackAllowed;

    public CircleProgressBar()
    {
      InitializeComponent();
      Percentage = 0;
    }

    public void setSelectedImageCount(int nCount)
    {
      m_nSelectedImageCount = nCount;
    }

    /// <summary>
    /// fProgress is the share of the pictures reached, 0..1.
    /// </summary>
    public void setNewProgress(double fProgress)
    {
      Percentage = fProgress * 100;
      countText.Text = (int)Math.Round(fProgress * m_nSelectedImageCount) + " / " + m_nSelectedImageCount;
    }

    public double Percentage
    {
      set
      {
        double fPercent = Math.Max(0, Math.Min(100, value));
        percentText.Text = (int)fPercent + " %";
        // A full circle is no arc, so 100 is drawn as two half circles.
        double fAngle = fPercent / 100 * 2 * Math.PI;
        Point center = new Point(CENTER, CENTER);
        Point start = new Point(center.X, center.Y - RADIUS);
        PathFigure figure = new PathFigure { StartPoint = start };
        if (fPercent >= 100)
        {
          figure.Segments.Add(new ArcSegment(new Point(center.X, center.Y + RADIUS), new Size(RADIUS, RADIUS), 0, false, SweepDirection.Clockwise, true));
          figure.Segments.Add(new ArcSegment(start, new Size(RADIUS, RADIUS), 0, false, SweepDirection.Clockwise, true));
        }
        else if (fPercent > 0)
        {
          Point end = new Point(center.X + RADIUS * Math.Sin(fAngle), center.Y - RADIUS * Math.Cos(fAngle));
          figure.Segments.Add(new ArcSegment(end, new Size(RADIUS, RADIUS), 0, fAngle > Math.PI, SweepDirection.Clockwise, true));
        }
        arc.Data = new PathGeometry(new[] { figure });
      }
    }

    public void FeedbackAllowed(bool bAllowed)
    {
      m_bFeedbackAllowed = bAllowed;
    }

    public void setBackgroundImage(Peru.Uri uri)
    {
      int nErrorCode = 0;
      ImageSource image = MainWindow.Instance.LoadThumbnail(uri, Globals.PreviewThumbnailSize, ref nErrorCode);
      backgroundBrush.ImageSource = nErrorCode == 0 ? image : null;
    }

    /// <summary>
    /// Ends the display (bHide hides the ring). nOptimizingLevel is the batch's mean optimisation level, -1 when
    /// there is none (another command or an error); with feedback allowed and switched on in the settings, it is
    /// shown once the caller has finished the batch.
    /// </summary>
    public void Completed(bool bHide, int nOptimizingLevel)
    {
      if (bHide)
        Visibility = Visibility.Collapsed;
      backgroundBrush.ImageSource = null;
      if (!m_bFeedbackAllowed || nOptimizingLevel < 0
          || MainWindow.Instance.LoadInt(Globals.REG_SHOW_PROCESSINGFEEDBACK, Globals.SHOWPROCESSINGFEEDBACK_DEFAULT) != 1)
        return;
      Dispatcher.BeginInvoke(new Action(() =>
      {
        MainWindow.Instance.HandleDarkenEffect(true);
        new FeedbackDialog(nOptimizingLevel, true).HandleShowModal();
        MainWindow.Instance.HandleDarkenEffect(false);
      }));
    }
  }
}

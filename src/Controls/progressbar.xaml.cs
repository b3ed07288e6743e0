/*
 * Progress bar drawn as two star-sized grid columns whose widths split the available space by the
 * progress fraction.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common;

namespace Photooptimizer.Controls
{
  public partial class Progressbar : UserControl
  {
    private double m_fProgress;

    public Progressbar()
    {
      this.InitializeComponent();
      m_fProgress = 0;
    }

    public double Progress
    {
      get { return m_fProgress; }
      set
      {
        // Clamped to 0 through 1: 0.3 gives star widths 0.3 and 0.7, so the first column takes 30
        // percent; 1.5 becomes 1 and fills the bar.
        m_fProgress = Math.Max(0, Math.Min(1, value));
        thumbColumn1.Width = new GridLength(m_fProgress, GridUnitType.Star);
        thumbColumn2.Width = new GridLength(1.0 - m_fProgress, GridUnitType.Star);
      }
    }
  }
}

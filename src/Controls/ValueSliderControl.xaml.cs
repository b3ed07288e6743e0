using System.Windows;
using System.Windows.Controls;

namespace Photooptimizer.Controls
{
  /// <summary>
  /// A labelled slider of the tool panels; every change of its value, also a programmatic one, raises SliderValueChanged.
  /// </summary>
  public partial class ValueSliderControl : UserControl
  {
    public delegate void ValueSliderChanged();
    public event ValueSliderChanged SliderValueChanged;

    public ValueSliderControl()
    {
      InitializeComponent();
    }

    public void setControlValues(string label, int value, int min, int max)
    {
      labelText.Text = label;
      slider.Minimum = min;
      slider.Maximum = max;
      slider.Value = value;
      // Hidden until configured: a panel shows only the sliders its parameters fill.
      Visibility = Visibility.Visible;
    }

    public double Value
    {
      get { return slider.Value; }
      set { slider.Value = value; }
    }

    public double Minimum
    {
      get { return slider.Minimum; }
    }

    public double Maximum
    {
      get { return slider.Maximum; }
    }

    private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (SliderValueChanged != null)
        SliderValueChanged();
    }
  }
}

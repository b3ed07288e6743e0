using System.Windows;
using System.Windows.Controls;

namespace Photooptimizer.Controls
{
  /// <summary>
  /// Slider for a print margin, spacing or size in the dialog's unit (cm or inch), bound through Value.
  /// </summary>
  public partial class UnitSliderControl : UserControl
  {
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(UnitSliderControl),
      new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(UnitSliderControl), new PropertyMetadata(10.0));

    // Set while Value is copied to the slider, so that the slider clamping it does not write the clamped value back.
    private bool m_bUpdatingSlider;

    public UnitSliderControl()
    {
      InitializeComponent();
    }

    public double Value
    {
      get { return (double)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    public double Maximum
    {
      get { return (double)GetValue(MaximumProperty); }
      set { SetValue(MaximumProperty, value); }
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      UnitSliderControl ctrl = (UnitSliderControl)d;
      ctrl.m_bUpdatingSlider = true;
      ctrl.slider.Value = (double)e.NewValue;
      ctrl.m_bUpdatingSlider = false;
    }

    private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (!m_bUpdatingSlider)
        Value = e.NewValue;
    }
  }
}

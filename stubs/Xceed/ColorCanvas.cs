// Stand-in for the outside library Xceed.Wpf.Toolkit's ColorCanvas: a colour picker made of A, R, G, B sliders and a preview.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Only four A, R, G, B sliders and a preview strip stand in for the Xceed picker here. The
    /// Xceed ColorCanvas also offers a colour shading area, a spectrum slider and a hex text box,
    /// none of which this stub has.
    /// </summary>
    public class ColorCanvas : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorCanvas),
            new FrameworkPropertyMetadata((Color?)Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorCanvas));

        private readonly Slider[] m_sliders = new Slider[4];
        private readonly Border m_preview = new Border { Height = 20, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Margin = new Thickness(0, 2, 0, 2) };
        private bool m_bUpdating;

        public ColorCanvas()
        {
            var panel = new StackPanel();
            panel.Children.Add(m_preview);
            string[] names = { "A", "R", "G", "B" };
            for (int i = 0; i < 4; i++)
            {
                var row = new DockPanel();
                var label = new TextBlock { Text = names[i], Width = 14, VerticalAlignment = VerticalAlignment.Center };
                DockPanel.SetDock(label, Dock.Left);
                m_sliders[i] = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1 };
                m_sliders[i].ValueChanged += (s, e) => OnSliderChanged();
                row.Children.Add(label);
                row.Children.Add(m_sliders[i]);
                panel.Children.Add(row);
            }
            Content = panel;
            ShowColor(SelectedColor);
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (ColorCanvas)d;
            canvas.ShowColor((Color?)e.NewValue);
            canvas.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }

        private void ShowColor(Color? color)
        {
            Color c = color ?? Colors.Transparent;
            m_bUpdating = true;
            m_sliders[0].Value = c.A; m_sliders[1].Value = c.R; m_sliders[2].Value = c.G; m_sliders[3].Value = c.B;
            m_bUpdating = false;
            m_preview.Background = new SolidColorBrush(c);
        }

        private void OnSliderChanged()
        {
            if (!m_bUpdating)
                SelectedColor = Color.FromArgb((byte)m_sliders[0].Value, (byte)m_sliders[1].Value, (byte)m_sliders[2].Value, (byte)m_sliders[3].Value);
        }
    }
}

/*
 * Adds an integer ColorMode to a WPF toggle button as a dependency property, so it can be set in
 * markup, styled or bound; the CLR property only wraps GetValue and SetValue.
 */
using System.Windows.Controls;
using System.Windows;


namespace Photooptimizer.classes
{
    public class ImageAgeToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public ImageAgeToggleButton()
        {
        }


        public int ColorMode
        {
            get { return (int)GetValue(ColorModeProperty); }
            set {SetValue(ColorModeProperty, value); }
        }

        // Dependency property for this button
        public static readonly DependencyProperty ColorModeProperty =
            DependencyProperty.Register("ColorMode", typeof(int), typeof(ImageAgeToggleButton),
            new PropertyMetadata()
            {
            }
        );

    }
    
}

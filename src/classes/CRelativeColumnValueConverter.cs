/*
 * Turns an optional width value into a grid column length and back, giving XAML one shared
 * instance. A number becomes a pixel width, and null becomes half a star. ConvertBack reverses
 * this by parsing the GridLength's text.
 */
using System;
using System.Windows.Markup;

namespace Photooptimizer.classes
{
    class CRelativeColumnValueConverter : MarkupExtension, System.Windows.Data.IValueConverter
    {
        private static CRelativeColumnValueConverter g_RelativeColumnValueConverter;
        public CRelativeColumnValueConverter()
        {
        }

        /// <summary>
        /// Every use of the markup extension gets the same instance, created on first use.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (g_RelativeColumnValueConverter == null)
                g_RelativeColumnValueConverter = new CRelativeColumnValueConverter();
            return g_RelativeColumnValueConverter;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                double dValue = (double)value;
                return new System.Windows.GridLength(dValue, System.Windows.GridUnitType.Pixel);
            }

            return new System.Windows.GridLength(0.5, System.Windows.GridUnitType.Star);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                System.Windows.GridLength gridLength = (System.Windows.GridLength)value;
                String sValue = gridLength.ToString();
                double dValue = 0.5;
                // A pixel length's text parses as its width; text that is not a plain number, such
                // as a star or Auto length, falls back to 0.5.
                if (!double.TryParse(sValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dValue))
                    dValue = 0.5;
                return dValue;
            }
            return 0.5;
        }
    }
}

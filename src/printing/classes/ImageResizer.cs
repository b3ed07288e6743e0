/*
 * Registers two attached double properties, MaxImageWidth and MaxImageHeight, which any
 * DependencyObject can carry. Static Get and Set accessors read and write them through GetValue
 * and SetValue, and both properties default to -1.0 when never set.
 */
using System;

using System.Windows;

using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Resources;


using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Photooptimizer.classes;

namespace Photooptimizer.printing.classes
{
    #region resizer
    /// <summary>
    /// Holds only static members, and the attached properties are registered with this type as
    /// owner, so XAML refers to them through this class name.
    /// </summary>
    internal class ImageResizer
    {
        /// <summary>
        /// GetMaxImageWidth returns -1.0 for an element on which this property was never set.
        /// </summary>
        public static readonly DependencyProperty MaxImageWidthProperty =
            DependencyProperty.RegisterAttached("MaxImageWidth", typeof(Double), typeof(ImageResizer),
            new PropertyMetadata(-1.0, new PropertyChangedCallback(OnDependencyChanged)));

        public static readonly DependencyProperty MaxImageHeightProperty =
            DependencyProperty.RegisterAttached("MaxImageHeight", typeof(Double), typeof(ImageResizer),
            new PropertyMetadata(-1.0, new PropertyChangedCallback(OnDependencyChanged)));

        public static void OnDependencyChanged(DependencyObject d,
    DependencyPropertyChangedEventArgs e)
        {
        }

        public static Double GetMaxImageWidth(DependencyObject d)
        {
            return (Double)d.GetValue(MaxImageWidthProperty);
        }

        public static void SetMaxImageWidth(DependencyObject d, Double newVal)
        {
            d.SetValue(MaxImageWidthProperty, newVal);
        }

        public static Double GetMaxImageHeight(DependencyObject d)
        {
            return (Double)d.GetValue(MaxImageHeightProperty);
        }

        public static void SetMaxImageHeight(DependencyObject d, Double newVal)
        {
            d.SetValue(MaxImageHeightProperty, newVal);
        }
    }
    #endregion resizer
}

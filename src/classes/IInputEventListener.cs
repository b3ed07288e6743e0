/*
 * Mouse and scroll handlers with WPF event-handler signatures, so an implementation's methods can
 * be attached directly to the matching UIElement and ScrollViewer events; IPictureView inherits
 * all five.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Photooptimizer.classes
{
    /// <summary>
    ///  definiert den Listener von Mausereignissen.
    /// </summary>
    public interface IInputEventListener
    {
        void OnLeftMouseDown(object sender, MouseButtonEventArgs e);
        void OnLeftMouseUp(object sender, MouseButtonEventArgs e);
        void OnMouseMove(object sender, MouseEventArgs e);
        void OnMouseWheel(object sender, MouseWheelEventArgs e);
        void OnScrollChanged(object sender, ScrollChangedEventArgs e);
    }
}

/*
 * Render hook that takes a WPF DrawingContext and the target render size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Photooptimizer.classes
{
    public interface IOutputEventListener
    {
        void OnRender(DrawingContext dc, Size renderSize);
    }
}

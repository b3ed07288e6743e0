using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Photooptimizer.classes.utils
{
    public static class Utils
    {
        /// <summary>
        /// The nearest element of type T from d (included) up the visual tree, or with
        /// bReturnTopMost the outermost one; null if there is none.
        /// </summary>
        public static T FindAnchestor<T>(DependencyObject d, bool bReturnTopMost = false) where T : DependencyObject
        {
            T found = null;
            while (d != null)
            {
                if (d is T)
                {
                    found = (T)d;
                    if (!bReturnTopMost)
                        break;
                }
                // Content elements such as a Run are not in the visual tree; they go by their
                // logical parent.
                d = (d is Visual || d is Visual3D) ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            return found;
        }
    }
}

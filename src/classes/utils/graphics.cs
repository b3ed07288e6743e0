using System.Windows;

namespace Photooptimizer.classes.utils
{
    /// <summary>
    /// Clamping helpers for the editors' coordinates.
    /// </summary>
    public static class graphics
    {
        public static int cutIntValueToRange(int nValue, int nMin, int nMax)
        {
            if (nValue < nMin)
                return nMin;
            if (nValue > nMax)
                return nMax;
            return nValue;
        }

        public static double cutdoubleValueToRange(double fValue, double fMin, double fMax)
        {
            if (fValue < fMin)
                return fMin;
            if (fValue > fMax)
                return fMax;
            return fValue;
        }

        /// <summary>
        /// Moves the point onto the nearest place inside the rectangle (x0, y0, fWidth, fHeight).
        /// </summary>
        public static void cutPointToRect(ref Point pt, double x0, double y0, double fWidth, double fHeight)
        {
            pt.X = cutdoubleValueToRange(pt.X, x0, x0 + fWidth);
            pt.Y = cutdoubleValueToRange(pt.Y, y0, y0 + fHeight);
        }

        /// <summary>
        /// The rectangle spanned by the two corners of rect, with its top-left corner first
        /// whichever way it was dragged.
        /// </summary>
        public static Rect correctRectangle(Rect rect)
        {
            if (rect.IsEmpty)
                return rect;
            return new Rect(new Point(rect.Left, rect.Top), new Point(rect.Right, rect.Bottom));
        }
    }
}

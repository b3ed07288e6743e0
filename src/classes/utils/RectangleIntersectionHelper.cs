using System;
using System.Collections.Generic;
using System.Windows;

namespace Photooptimizer.classes.utils
{
    /// <summary>
    /// Clips lines to the picture rectangle (0, 0, width, height), for the horizon tool's grid.
    /// </summary>
    public class RectangleIntersectionHelper
    {
        private double m_fWidth;
        private double m_fHeight;

        public void Init()
        {
            m_fWidth = 0;
            m_fHeight = 0;
        }

        public void SetRectangle(double fWidth, double fHeight)
        {
            m_fWidth = fWidth;
            m_fHeight = fHeight;
        }

        /// <summary>
        /// Adds the two points where the line through origin with direction dir enters and leaves
        /// the rectangle. Nothing is added if the line misses it or dir is zero.
        /// </summary>
        public void CalcIntersections(Point origin, Vector dir, List<Point> result)
        {
            double tMin = double.NegativeInfinity;
            double tMax = double.PositiveInfinity;
            if (!clipAxis(origin.X, dir.X, m_fWidth, ref tMin, ref tMax) ||
                !clipAxis(origin.Y, dir.Y, m_fHeight, ref tMin, ref tMax) ||
                double.IsInfinity(tMin) || double.IsInfinity(tMax) || tMin > tMax)
            {
                return;
            }
            result.Add(origin + tMin * dir);
            result.Add(origin + tMax * dir);
        }

        // Narrows [tMin, tMax] to the parameters whose coordinate o + t * d lies in [0, fSize].
        private static bool clipAxis(double o, double d, double fSize, ref double tMin, ref double tMax)
        {
            if (d == 0)
                return o >= 0 && o <= fSize;
            double t1 = (0 - o) / d;
            double t2 = (fSize - o) / d;
            tMin = Math.Max(tMin, Math.Min(t1, t2));
            tMax = Math.Min(tMax, Math.Max(t1, t2));
            return true;
        }
    }
}

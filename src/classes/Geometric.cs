/*
 * Static 2D helpers on WPF Point and Vector: segment intersection, tolerant point equality and
 * proximity, box containment, projection onto a line, and the angle between two vectors.
 * IsPointNearVector builds on GetPerpendicularPoint, and the other methods stand alone.
 */
using System;
using System.Windows;

namespace Photooptimizer.classes
{
    public class Geometric
    {
        public static bool VectorIntersectsLine(Point a1, Point a2, Point b1, Vector vb, ref Point intersection)
        {
            // Resets intersection so that every false return leaves it at (0,0).
            intersection.X = 0;
            intersection.Y = 0;
            Vector va = a2 - a1;
            // A near-zero cross product means the segments are parallel or collinear, so they
            // return false even when they overlap.
            double cross = va.X * vb.Y - va.Y * vb.X;
            if (Math.Abs(cross) < 0.00001)
                return false;

            Vector diff = b1 - a1;
            // t1 is the fraction along a1 to a2, and t2 is the fraction along b1 to b1+vb; both
            // must lie in [0,1], endpoints included.
            double t1 = (diff.X * vb.Y - diff.Y * vb.X) / cross;
            if (t1 < 0 || t1 > 1)
                return false;
            double t2 = (diff.X * va.Y - diff.Y * va.X) / cross;
            if (t2 < 0 || t2 > 1)
                return false;

            // Example: a1=(0,0), a2=(10,0), b1=(5,-5), vb=(0,10) gives cross=100, t1=0.5, t2=0.5, so
            // the intersection is (5,0).
            intersection = a1 + t1 * (va);
            return true;
        }

        public static bool PointIsEqual(Point pt1, Point pt2)
        {
            return Math.Abs(pt1.X - pt2.X) < 0.00001 && Math.Abs(pt1.Y - pt2.Y) < 0.00001;
        }

        public static bool PointIsNear(Point point1, Point point2, double fDistance = 5.0)
        {
            return (point2 - point1).Length <= fDistance;
        }

        public static double PointGetDistance(Point point1, Point point2)
        {
            return (point2 - point1).Length;
        }

        /// <summary>
        /// x1,y1 must be the minimum corner; swapped bounds make every point fail.
        /// </summary>
        public static bool IsPointInRect(Point point, double x1, double y1, double x2, double y2)
        {
            return point.X >= x1 && point.X <= x2 && point.Y >= y1 && point.Y <= y2;
        }

        public static bool GetPerpendicularPoint(Point pt, Point linePt, Vector lineVec, ref Point result)
        {
            double sqrLen = lineVec.X * lineVec.X + lineVec.Y * lineVec.Y;
            if (sqrLen > 0)
            {
                double dx = pt.X - linePt.X;
                double dy = pt.Y - linePt.Y;
                // t is the projection of pt onto the infinite line, so the foot may fall outside
                // linePt to linePt+lineVec; pt=(3,4), linePt=(0,0), lineVec=(2,0) gives t=1.5 and
                // result (3,0).
                double t = (lineVec.X * dx + lineVec.Y * dy) / sqrLen;
                result.X = linePt.X + t * lineVec.X;
                result.Y = linePt.Y + t * lineVec.Y;
                return true;
            }
            else
                return false; // vector is invalid
        }

        public static bool IsPointNearVector(Point point, Point linePt, Vector lineVec, double fDistance = 5.0)
        {
            Point closest = new Point();
            if (!GetPerpendicularPoint(point, linePt, lineVec, ref closest))
                return false;
            // Strict less-than here, whereas PointIsNear accepts a distance equal to fDistance.
            return (closest - point).Length < fDistance;
        }

        public static double VectorGetDifferenceAngle(Vector v1, Vector v2)
        {
            double len1 = v1.Length;
            double len2 = v2.Length;

            // A zero-length vector is reported as pi, the same as opposite directions.
            if (len1 == 0 || len2 == 0)
                return Math.PI;

            // Vector times Vector is the dot product of the unit vectors, so the result of Acos
            // lies in [0, pi] and carries no sign.
            double cosTerm = ((v1 / len1) * (v2 / len2));

            // clamp the cosine to [-1, 1] in case of floating point imprecision
            cosTerm = Math.Max(-1.0f, Math.Min(cosTerm, 1.0f));

            return (Math.Acos(cosTerm));

        }


    }
}

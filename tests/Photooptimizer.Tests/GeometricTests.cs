/*
 * Tests the geometry helpers used by the picture editors: the unsigned angle between two vectors,
 * and the near-point and in-rectangle hit tests with their edge cases.
 */
using System;
using System.Windows;
using Photooptimizer.classes;
using Xunit;

namespace Photooptimizer.Tests
{
    public class GeometricTests
    {
        [Fact]
        public void HorizonAngle_IsTheUnsignedAngleBetweenTheVectors()
        {
            // The third argument sets the number of decimal places xUnit compares.
            Assert.Equal(Math.PI / 2, Geometric.VectorGetDifferenceAngle(new Vector(1, 0), new Vector(0, 3)), 9);
            Assert.Equal(Math.PI, Geometric.VectorGetDifferenceAngle(new Vector(2, 0), new Vector(-1, 0)), 9);
            // equal directions whose rounded cosine exceeds 1 still give 0, not NaN
            Assert.Equal(0, Geometric.VectorGetDifferenceAngle(new Vector(1, 5), new Vector(1, 5)));
            // A zero-length vector gives π, not 0 or NaN.
            Assert.Equal(Math.PI, Geometric.VectorGetDifferenceAngle(new Vector(0, 0), new Vector(1, 0)));
        }

        [Fact]
        public void EditorHitTests_CountTheEdge()
        {
            // handles of the rotate, horizon, perspective and clone-area editors
            Assert.True(Geometric.PointIsNear(new Point(0, 0), new Point(3, 4), 5));
            Assert.False(Geometric.PointIsNear(new Point(0, 0), new Point(3, 4.01), 5));
            // isPointOnPicture
            Assert.True(Geometric.IsPointInRect(new Point(0, 100), 0, 0, 200, 100));
            Assert.False(Geometric.IsPointInRect(new Point(-0.5, 50), 0, 0, 200, 100));
            Assert.False(Geometric.IsPointInRect(new Point(100, 100.5), 0, 0, 200, 100));
        }
    }
}

using System.Windows;
using Photooptimizer.classes;
using Xunit;

namespace Photooptimizer.Tests
{
    public class GeometricTests
    {
        [Fact]
        public void VectorIntersectsLine_FindsTheCrossingAndRejectsParallelAndMissingSegments()
        {
            Point hit = new Point();
            Assert.True(Geometric.VectorIntersectsLine(new Point(0, 0), new Point(10, 0), new Point(5, -5), new Vector(0, 10), ref hit));
            Assert.Equal(new Point(5, 0), hit);

            Assert.False(Geometric.VectorIntersectsLine(new Point(0, 0), new Point(10, 0), new Point(0, 5), new Vector(10, 0), ref hit));
            Assert.Equal(new Point(0, 0), hit);

            Assert.False(Geometric.VectorIntersectsLine(new Point(0, 0), new Point(10, 0), new Point(15, -5), new Vector(0, 10), ref hit));
        }
    }
}

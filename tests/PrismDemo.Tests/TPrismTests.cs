/*
 * Builds a TPrism from four fixed corners and checks its centre. Also checks that rotate_base
 * turns every corner about that centre by the step in degrees, that 360 one-degree steps bring the
 * corners back, and that render does not move them.
 */
using System;
using System.Drawing;
using prism;

namespace PrismDemo.Tests
{
    public class TPrismTests
    {
        static TPrism Prism(double step)
        {
            Program.__InitModule__();
            return new TPrism(new Point(200, 100), new Point(400, 100), new Point(350, 200), new Point(150, 200), 200, step, Color.Red);
        }

        static double Distance(Point from, Point to) => Math.Sqrt(Math.Pow(to.X - from.X, 2) + Math.Pow(to.Y - from.Y, 2));

        static double Direction(Point from, Point to) => Math.Atan2(to.Y - from.Y, to.X - from.X);

        [Fact]
        public void CentralPointLiesHalfwayBackFromTheThirdCorner()
        {
            // (275, 150) is the midpoint of a (200,100) and c (350,200), and also of b (400,100)
            // and d (150,200).
            Assert.Equal(new Point(275, 150), Prism(1).central_point);
        }

        [Theory]
        [InlineData(10)]
        [InlineData(-10)]
        public void RotateBaseTurnsEveryCornerAboutTheCentre(double step)
        {
            var prism = Prism(step);
            var before = new[] { prism.a, prism.b, prism.c, prism.d };

            prism.rotate_base();

            var after = new[] { prism.a, prism.b, prism.c, prism.d };
            for (int i = 0; i < 4; i++)
            {
                // Corners are rounded to whole pixels, so distance and angle hold to within a pixel's worth.
                Assert.InRange(Distance(prism.central_point, after[i]) - Distance(prism.central_point, before[i]), -1, 1);
                var turned = Direction(prism.central_point, after[i]) - Direction(prism.central_point, before[i]);
                // IEEERemainder wraps the difference into ±π, so crossing the seam of Atan2 counts
                // as the small turn: going from 175° to -175° gives -350°, which wraps to 10°.
                turned = Math.IEEERemainder(turned, 2 * Math.PI) * 180 / Math.PI;
                Assert.InRange(turned, step - 1, step + 1);
            }
        }

        [Fact]
        public void AWholeTurnBringsTheCornersBack()
        {
            var prism = Prism(1);
            var before = new[] { prism.a, prism.b, prism.c, prism.d };

            for (int i = 0; i < 360; i++)
                prism.rotate_base();

            var after = new[] { prism.a, prism.b, prism.c, prism.d };
            for (int i = 0; i < 4; i++)
                Assert.InRange(Distance(before[i], after[i]), 0, 1);
        }

        [Fact]
        public void RenderLeavesTheCornersWhereTheyWere()
        {
            var prism = Prism(1);
            var before = new[] { prism.a, prism.b, prism.c, prism.d };

            prism.render();

            // Point equality compares exact coordinates, so any shift caused by render fails the
            // test.
            Assert.Equal(before, new[] { prism.a, prism.b, prism.c, prism.d });
        }
    }
}

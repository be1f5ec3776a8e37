using System.Drawing;
using GraphABC;
using PABCSystem;
using PABCExtensions;
namespace prism
{
    /// <summary>
    /// A prism with a four-corner top face. The bottom face is the same shape shifted down by
    /// length pixels.
    /// </summary>
    public class TPrism
    {
        public Point a;
        
        public Point b;
        
        public Point c;
        
        public Point d;
        
        public Point central_point;
        
        public int length;
        
        public double angle;
        
        public Color color;
        
        // The corners as they were made, and how many times rotate_base has turned them.
        Point start_a, start_b, start_c, start_d;
        
        int turns;
        
        public TPrism(Point aa, Point bb, Point cc, Point dd, int len, double ang, Color col)
        {
            a = aa;
            b = bb;
            c = cc;
            d = dd;
            length = len;
            // Degrees are converted to radians. For example, 1 becomes about 0.01745 rad of turn
            // per frame.
            angle = ang * 0.017453292519943295;
            // This takes the midpoint between a and c on each axis. For
            // c=(350,200) and a=(200,100), the result is (275,150).
            central_point = new Point((a.X + c.X) / 2,(a.Y + c.Y) / 2);
            color = col;
            start_a = a; start_b = b; start_c = c; start_d = d;
        }
        
        public void render()
        {
            // Every edge uses the prism colour, overwriting the caller's pen colour.
            GraphABC.GraphABC.Pen().Color = color;
            GraphABC.GraphABC.Line(a.X,a.Y,b.X,b.Y);
            GraphABC.GraphABC.Line(b.X,b.Y,c.X,c.Y);
            GraphABC.GraphABC.Line(c.X,c.Y,d.X,d.Y);
            GraphABC.GraphABC.Line(d.X,d.Y,a.X,a.Y);
            // Each MoveTo happens before the shift, so the vertical edge runs from the top corner
            // to the bottom corner.
            GraphABC.GraphABC.MoveTo(a.X,a.Y);
            a.Y += length;
            GraphABC.GraphABC.LineTo(a.X,a.Y);
            GraphABC.GraphABC.MoveTo(b.X,b.Y);
            b.Y += length;
            GraphABC.GraphABC.LineTo(b.X,b.Y);
            GraphABC.GraphABC.MoveTo(c.X,c.Y);
            c.Y += length;
            GraphABC.GraphABC.LineTo(c.X,c.Y);
            GraphABC.GraphABC.MoveTo(d.X,d.Y);
            d.Y += length;
            GraphABC.GraphABC.LineTo(d.X,d.Y);
            GraphABC.GraphABC.Line(a.X,a.Y,b.X,b.Y);
            GraphABC.GraphABC.Line(b.X,b.Y,c.X,c.Y);
            GraphABC.GraphABC.Line(c.X,c.Y,d.X,d.Y);
            GraphABC.GraphABC.Line(d.X,d.Y,a.X,a.Y);
            // The corners are restored, so after render the top face is back where it started.
            a.Y -= length;
            b.Y -= length;
            c.Y -= length;
            d.Y -= length;
        }
        
        /// <summary>
        /// Point is a struct, so changing p here leaves the caller's point untouched. p is turned
        /// by the whole angle turned so far (angle times turns); the result is rounded to whole
        /// pixels.
        /// </summary>
        public Point rotate(Point cp, Point p)
        {
            var angle = this.angle * turns;
            p.X -= cp.X;
            p.Y -= cp.Y;
            Point newp = new Point(PABCSystem.PABCSystem.Round(p.X * PABCSystem.PABCSystem.Cos(angle) - p.Y * PABCSystem.PABCSystem.Sin(angle)) + cp.X,PABCSystem.PABCSystem.Round(p.X * PABCSystem.PABCSystem.Sin(angle) + p.Y * PABCSystem.PABCSystem.Cos(angle)) + cp.Y);
            return newp;
        }
        
        public void rotate_base()
        {
            TPrism o = this;
            // All four top corners turn by the same angle around the fixed central point. Each
            // is worked out from its starting corner, so pixel rounding does not add up frame
            // after frame.
            turns++;
            a = o.rotate(central_point,start_a);
            b = o.rotate(central_point,start_b);
            c = o.rotate(central_point,start_c);
            d = o.rotate(central_point,start_d);
        }
        
        protected internal TPrism()
        {
        }
    }
}

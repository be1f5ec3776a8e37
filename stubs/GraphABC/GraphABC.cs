// Stand-in for the GraphABC runtime module (not served by any registry): only the members the
// prism demo calls. Drawing is real: into an off-screen bitmap that a Windows Forms window shows.
// After LockDrawing nothing reaches the screen until Redraw; closing the window ends the program.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace GraphABC
{
    public class GraphABCWindow
    {
        public int Width
        {
            get { return GraphABC.Surface.Width; }
            set { GraphABC.Resize(value, Height); }
        }

        public int Height
        {
            get { return GraphABC.Surface.Height; }
            set { GraphABC.Resize(Width, value); }
        }
    }

    public class GraphABCPen
    {
        public Color Color { get; set; } = Color.Black;
    }

    public class GraphABCBrush
    {
        public Color Color { get; set; } = Color.White;
    }

    public static class GraphABC
    {
        public static readonly Color clBlack = Color.Black;
        public static readonly Color clWhite = Color.White;

        static readonly object gate = new object();
        static readonly Random random = new Random();
        static readonly GraphABCWindow window = new GraphABCWindow();
        static readonly GraphABCPen pen = new GraphABCPen();
        static readonly GraphABCBrush brush = new GraphABCBrush();
        static Bitmap shown;
        static Form form;
        static bool locked;
        static Point position;

        internal static Bitmap Surface { get; private set; } = NewSurface(640, 480);

        public static void __InitModule__()
        {
            if (form != null)
                return;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                form = new ScreenForm { Text = "GraphABC", ClientSize = Surface.Size };
                form.FormClosed += (s, e) => Environment.Exit(0);
                form.Shown += (s, e) => ready.Set();
                Application.Run(form);
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            Present();
        }

        public static GraphABCWindow Window() => window;

        public static GraphABCPen Pen() => pen;

        public static GraphABCBrush Brush() => brush;

        public static Color clRandom() => Color.FromArgb(random.Next(256), random.Next(256), random.Next(256));

        public static void LockDrawing() => locked = true;

        /// <summary>Shows everything drawn so far.</summary>
        public static void Redraw() => Present();

        public static void ClearWindow(Color color) => Draw(g => g.Clear(color));

        public static void Line(int x1, int y1, int x2, int y2)
        {
            using (var line = new Pen(pen.Color))
                Draw(g => g.DrawLine(line, x1, y1, x2, y2));
        }

        public static void MoveTo(int x, int y) => position = new Point(x, y);

        public static void LineTo(int x, int y)
        {
            Line(position.X, position.Y, x, y);
            MoveTo(x, y);
        }

        public static void FillCircle(int x, int y, int r)
        {
            using (var fill = new SolidBrush(brush.Color))
                Draw(g => g.FillEllipse(fill, x - r, y - r, 2 * r, 2 * r));
        }

        static Bitmap NewSurface(int width, int height)
        {
            var bitmap = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
            using (var g = Graphics.FromImage(bitmap))
                g.Clear(Color.White);
            return bitmap;
        }

        internal static void Resize(int width, int height)
        {
            lock (gate)
            {
                var old = Surface;
                Surface = NewSurface(width, height);
                using (var g = Graphics.FromImage(Surface))
                    g.DrawImage(old, 0, 0);
                old.Dispose();
            }
            if (form != null)
                form.BeginInvoke((Action)(() => form.ClientSize = new Size(width, height)));
            if (!locked)
                Present();
        }

        static void Draw(Action<Graphics> paint)
        {
            lock (gate)
                using (var g = Graphics.FromImage(Surface))
                    paint(g);
            if (!locked)
                Present();
        }

        static void Present()
        {
            if (form == null)
                return;
            lock (gate)
            {
                shown?.Dispose();
                shown = (Bitmap)Surface.Clone();
            }
            try
            {
                form.BeginInvoke((Action)form.Invalidate);
            }
            catch (InvalidOperationException)
            {
                // The window is closing; the process ends with it.
            }
        }

        class ScreenForm : Form
        {
            public ScreenForm()
            {
                DoubleBuffered = true;
                FormBorderStyle = FormBorderStyle.FixedSingle;
                MaximizeBox = false;
            }

            protected override void OnPaintBackground(PaintEventArgs e) { }

            protected override void OnPaint(PaintEventArgs e)
            {
                lock (gate)
                    if (shown != null)
                        e.Graphics.DrawImageUnscaled(shown, 0, 0);
            }
        }
    }
}

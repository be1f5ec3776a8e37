/*
 * Builds two prisms with the same base and a random color each, then redraws them forever in a 600
 * by 500 window. Each frame clears to black and draws a white vertical axis for each prism. It
 * marks the prism's center and that center moved down by its length. It then renders the prism in
 * its current pose before rotate_base advances it one step. The two prisms turn one degree per
 * frame in opposite directions, and locked drawing means each frame appears only at Redraw.
 */
using System.Drawing;
using GraphABC;
using PABCSystem;
using PABCExtensions;
namespace prism
{
    public class Program
    {
        public static TPrism[] arr_prism;
        
        public static void Main()
        {
            // Init runs first so the graphics and system modules are ready before Run draws
            // anything.
            __InitModule__();
            __FinalizeModule__();
            Run();
            PABCSystem.PABCSystem.__FinalizeModule__();
        }
        
        public static void Run()
        {
            {
                int i = 0;
                if(arr_prism!=null)
                    i = arr_prism.Length;
                System.Array.Resize(ref arr_prism,2);
                GraphABC.GraphABC.LockDrawing();
                // The angles 1 and -1 are degrees per frame. The base gives a central point of
                // (275,150), so the lower dot sits at (275,350).
                arr_prism[0] = new TPrism(new Point(200,100),new Point(400,100),new Point(350,200),new Point(150,200),200,1,GraphABC.GraphABC.clRandom());
                arr_prism[1] = new TPrism(new Point(200,100),new Point(400,100),new Point(350,200),new Point(150,200),200,-1,GraphABC.GraphABC.clRandom());
                GraphABC.GraphABC.Window().Width = 600;
                GraphABC.GraphABC.Window().Height = 500;
                while(true)
                {
                    GraphABC.GraphABC.ClearWindow(GraphABC.GraphABC.clBlack);
                    int ii = 0;
                    int _end = prism.Program.arr_prism.Length - 1;
                    for (ii = 0; ii <= _end; ++ii)
                    {
                        GraphABC.GraphABC.Brush().Color = GraphABC.GraphABC.clWhite;
                        GraphABC.GraphABC.Pen().Color = GraphABC.GraphABC.clWhite;
                        // These two lines run from the center to y 0 and down to the window
                        // height, so the axis spans the whole window.
                        GraphABC.GraphABC.Line(prism.Program.arr_prism[ii].central_point.X,prism.Program.arr_prism[ii].central_point.Y,prism.Program.arr_prism[ii].central_point.X,0);
                        GraphABC.GraphABC.Line(prism.Program.arr_prism[ii].central_point.X,prism.Program.arr_prism[ii].central_point.Y,prism.Program.arr_prism[ii].central_point.X,GraphABC.GraphABC.Window().Height);
                        GraphABC.GraphABC.FillCircle(prism.Program.arr_prism[ii].central_point.X,prism.Program.arr_prism[ii].central_point.Y,3);
                        GraphABC.GraphABC.FillCircle(prism.Program.arr_prism[ii].central_point.X,prism.Program.arr_prism[ii].central_point.Y + prism.Program.arr_prism[ii].length,3);
                        prism.Program.arr_prism[ii].render();
                        prism.Program.arr_prism[ii].rotate_base();
                    }
                    // The 5 ms pause per frame sets how fast the prisms turn.
                    PABCSystem.PABCSystem.Sleep(5);
                    GraphABC.GraphABC.Redraw();
                }
            }
        }
        
        public static bool __initialized = false;
        
        public static void __InitModule__()
        {
            // The flag turns repeat calls into no-ops, so the config entries are added and the
            // modules started only once.
            if (__initialized)
                return;
            __initialized = true;
            PABCSystem.PABCSystem.__CONFIG__.Add("locale","ru");
            PABCSystem.PABCSystem.__CONFIG__.Add("full_locale","ru-RU");
            __RedirectIOMode.__RedirectIOMode.__InitModule__();
            GraphABC.GraphABC.__InitModule__();
            PABCSystem.PABCSystem.__InitModule__();
            PABCExtensions.PABCExtensions.__InitModule__();
        }
        
        public static void __FinalizeModule__()
        {
        }
    }
}

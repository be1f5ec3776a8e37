// Stand-in for the __RedirectIOMode runtime module (not served by any registry): the demo only
// initialises it.
namespace __RedirectIOMode
{
    public static class __RedirectIOMode
    {
        public static void __InitModule__() { }
    }
}

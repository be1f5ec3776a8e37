// Stand-in for the PABCExtensions runtime module (not served by any registry): the demo only
// initialises it.
namespace PABCExtensions
{
    public static class PABCExtensions
    {
        public static void __InitModule__() { }
    }
}

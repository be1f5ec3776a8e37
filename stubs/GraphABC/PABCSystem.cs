// Stand-in for the PABCSystem runtime module (not served by any registry): only the members
// the prism demo calls, with the usual Pascal meanings.
using System;
using System.Collections.Generic;
using System.Threading;

namespace PABCSystem
{
    public static class PABCSystem
    {
        public static Dictionary<string, object> __CONFIG__ = new Dictionary<string, object>();

        public static void __InitModule__() { }

        public static void __FinalizeModule__() { }

        /// <summary>Rounds to the nearest integer, halves away from zero.</summary>
        public static int Round(double x) => (int)Math.Round(x, MidpointRounding.AwayFromZero);

        public static double Sqrt(double x) => Math.Sqrt(x);

        public static int Sqr(int x) => x * x;

        public static double Sin(double x) => Math.Sin(x);

        public static double Cos(double x) => Math.Cos(x);

        public static void Sleep(int ms) => Thread.Sleep(ms);
    }
}

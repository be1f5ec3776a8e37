/*
 * Calls an instance method by name, choosing the overload from the runtime types of the arguments.
 */
using System;
using System.Linq;
using System.Reflection;


namespace Prism.Utilities
{
    internal static class ReflectionUtility
    {
        public static void Invoke(object instance, string name, params object[] parameters)
        {
            var method = GetMethod(instance, name, parameters);

            if (method != null)
            {
                method.Invoke(instance, parameters);
                return;
            }

            // Throws InvalidOperationException when no method with that name and those argument
            // types exists.
            throw new InvalidOperationException();
        }


        static MethodInfo GetMethod(object inst, string name, params object[] p)
        {
            var type = inst.GetType();

            // Argument types come from the runtime values, so a null argument throws here before
            // any lookup.
            var types = p.Select(pm => pm.GetType()).ToArray();

            var method = type.GetMethod(
                name,
                BindingFlags.Instance | BindingFlags.Public,
                null, types, null);

            // A public method is preferred. A non-public method with the same signature is used
            // only when no public one fits.
            if (method == null)
            {
                method = type.GetMethod(
                    name, 
                    BindingFlags.Instance | BindingFlags.NonPublic, 
                    null, types, null);
            }

            return method;
        }
    }
}

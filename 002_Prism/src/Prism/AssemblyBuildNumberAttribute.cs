/*
 * Assembly-level attribute that stores a build number as plain text, without parsing or validating
 * it.
 */
using System;


namespace Prism
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public class AssemblyBuildNumberAttribute : Attribute
    {
        public AssemblyBuildNumberAttribute(string buildNumber)
        {
            this.BuildNumber = buildNumber;
        }

        public string BuildNumber { get; }
    }
}

/*
 * Assembly-level attribute that keeps the build date text as given and also exposes it as a
 * DateTime when it parses.
 */
using System;
using System.Globalization;


namespace Prism
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public class AssemblyBuildDateAttribute : Attribute
    {
        public AssemblyBuildDateAttribute(string dateString)
        {
            this.BuildDateString = dateString;

            // The text must be exactly eight digits in year, month, day order. If it doesn't
            // parse, BuildDate stays default(DateTime) while BuildDateString still holds the raw
            // text.
            if (DateTime.TryParseExact(dateString, "yyyyMMdd", CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date))
            {
                this.BuildDate = date;
            }
        }

        public DateTime BuildDate { get; }

        public string BuildDateString { get; }
    }
}

using System;
using System.Linq;

namespace Prism.Models
{
    /// <summary>
    /// A US state, district, territory or military post office by its postal abbreviation.
    /// </summary>
    public sealed class State
    {
        private static readonly string[] Abbreviations =
        {
            "AL", "AK", "AZ", "AR", "CA", "CO", "CT", "DE", "FL", "GA", "HI", "ID", "IL", "IN", "IA", "KS", "KY",
            "LA", "ME", "MD", "MA", "MI", "MN", "MS", "MO", "MT", "NE", "NV", "NH", "NJ", "NM", "NY", "NC", "ND",
            "OH", "OK", "OR", "PA", "RI", "SC", "SD", "TN", "TX", "UT", "VT", "VA", "WA", "WV", "WI", "WY",
            "DC", "AS", "GU", "MP", "PR", "VI", "AA", "AE", "AP"
        };

        private State(string abbreviation)
        {
            Abbreviation = abbreviation;
        }

        public string Abbreviation { get; }

        /// <summary>
        /// Case is ignored; null when the abbreviation is unknown, full names included.
        /// </summary>
        public static State FromAbbreviation(string abbreviation)
        {
            var match = Abbreviations.FirstOrDefault(a => string.Equals(a, abbreviation, StringComparison.OrdinalIgnoreCase));
            return match == null ? null : new State(match);
        }
    }
}

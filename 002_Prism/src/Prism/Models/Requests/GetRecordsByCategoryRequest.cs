/*
 * Filters records by BillerCategory and a LastUpdated DateTime, which defaults to MinValue.
 */
using System;

namespace Prism.Models.Requests
{
    public class GetRecordsByCategoryRequest
    {
        public BillerCategory BillerCategory { get; set; }
        public DateTime LastUpdated { get; set; }
    }
}

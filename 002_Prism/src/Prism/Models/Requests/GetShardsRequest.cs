/*
 * Selects a Year and a Month as ints, both of which are zero when unset.
 */
namespace Prism.Models.Requests
{
    public class GetShardsRequest
    {
        public int Year { get; set; }
        public int Month { get; set; }
    }
}

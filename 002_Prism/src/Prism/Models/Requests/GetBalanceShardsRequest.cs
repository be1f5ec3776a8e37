/*
 * Carries a single range type and an array of range types side by side.
 */
namespace Prism.Models.Requests
{
    public class GetBalanceShardsRequest
    {
        public BalanceShardRangeType Type { get; set; }
        public BalanceShardRangeType[] Types { get; set; }
    }
}

/*
 * Names one shard by its ShardId for dismissal.
 */
namespace Prism.Models.Requests
{
    public class DismissShardRequest
    {
        public string ShardId { get; set; }
    }
}

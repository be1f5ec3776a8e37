/*
 * Names the payday to archive by its PaydayId string.
 */
namespace Prism.Models.Requests
{
    public class ArchivePaydayRequest
    {
        public string PaydayId { get; set; }
    }
}

/*
 * Carries no fields, so its type alone identifies the call.
 */
namespace Prism.Models.Requests
{
    public class CancelUpdateUsernameRequest
    {
    }
}

/*
 * Profile must match a stored profile's ExtractedId, or the call is refused.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class SetProfileContract
    {
        public string? Profile { get; set; }
    }
}

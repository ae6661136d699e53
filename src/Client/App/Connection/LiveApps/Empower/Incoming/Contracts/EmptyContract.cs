/*
 * Has no members, for calls that carry no data.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class EmptyContract
    {
    }
}

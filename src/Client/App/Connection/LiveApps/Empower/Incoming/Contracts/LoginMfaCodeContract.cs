/*
 * Call data holding only a nullable Pin.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class LoginMfaCodeContract
    {
        public string? Pin { get; set; }
    }
}

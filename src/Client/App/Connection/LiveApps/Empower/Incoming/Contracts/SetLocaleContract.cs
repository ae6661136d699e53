/*
 * SetLocaleContractLogic refuses this Locale when it is null or empty.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class SetLocaleContract
    {
        public string? Locale { get; set; }
    }
}

/*
 * Holds the one flag passed unchanged to StatusProvider.SetPinCaching.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class SetPinCachingContract
    {
        public bool PinCaching { get; set; }
    }
}

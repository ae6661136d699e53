/*
 * Callback that receives a site name as its only argument.
 */
namespace Shared.Client.Logic.Provider.Interfaces
{
    public delegate void VpndDisconnectedDelegate(string site);
}

/*
 * Handler signature carrying the sites plus ip4 and ip6 strings, either possibly null.
 */
using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Proxy
{
    public delegate void OnProxySiteStatusChangedDelegate(Sites sites, string? ip4, string? ip6);
}

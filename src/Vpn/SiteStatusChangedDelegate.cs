/*
 * Callback signature that passes a Sites value and two nullable address strings.
 */
using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Vpn;

public delegate void SiteStatusChangedDelegate(Sites sites, string? ip4, string? ip6);

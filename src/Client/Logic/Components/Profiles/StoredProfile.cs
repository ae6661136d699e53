using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Spa;

namespace Shared.Client.Logic.Components.Profiles;

/// <summary>
/// A profile as the settings keep it: what its link carried, the identity provider as the
/// controller described it, and the remember-me choice. An administrator may put profiles into a
/// failover group with a weight; weight 0 marks a fallback.
/// </summary>
public class StoredProfile
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string ControllerUrl { get; set; } = "";
    public SpaConfig? Spa { get; set; }
    public string CaFingerprint { get; set; } = "";
    public ProviderNameObject IdentityProvider { get; set; } = new();
    public bool RememberMe { get; set; }
    public string? Group { get; set; }
    public int Weight { get; set; }
}

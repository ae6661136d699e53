using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.Profiles;

/// <summary>
/// A stored connection profile: a controller, its pinned CA and the identity provider to sign in
/// with. ExtractedId identifies it among the stored profiles. The fingerprint changes when the
/// controller moves to its next CA.
/// </summary>
public class Profile
{
    public Profile(string name, string extractedId, string caFingerprint, ControllerUrl controllerUrl,
        IdentityProvider identityProvider, ProfileGrouping? grouping = null)
    {
        Name = name;
        ExtractedId = extractedId;
        CaFingerprint = caFingerprint;
        ControllerUrl = controllerUrl;
        IdentityProvider = identityProvider;
        Grouping = grouping;
    }

    public string Name { get; }
    public string ExtractedId { get; }
    public string CaFingerprint { get; set; }
    public ControllerUrl ControllerUrl { get; }
    public IdentityProvider IdentityProvider { get; }
    public ProfileGrouping? Grouping { get; }

    public string ToLogString()
    {
        var grouping = Grouping == null ? "" : $", group '{Grouping.Name}' weight {Grouping.Weight}";
        return $"profile '{Name}' ({ExtractedId}) at {ControllerUrl?.Url}{grouping}";
    }
}

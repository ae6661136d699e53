using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.Profiles;

public class Profile
{
    public string Name { get; }
    public string ExtractedId { get; }
    public string CaFingerprint { get; }
    public ControllerUrl ControllerUrl { get; }
    public IdentityProvider IdentityProvider { get; }
    public ProfileGrouping? Grouping { get; }

    public string ToLogString()
    {
        throw new NotImplementedException();
    }
}

using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.Setup;

public class Setup
{
    public Setup(ISettingsManager settingsManager, ISecureStorage secureStorage, SessionCollection sessionCollection)
    {
    }

    public bool Created { get; }

    public void UpdateIdentityProvider(IdentityProvider provider)
    {
        throw new NotImplementedException();
    }

    public void ClearRememberMe()
    {
        throw new NotImplementedException();
    }

    public void MigrateProfilesCaFingerprints(string currentFingerprint, string nextFingerprint)
    {
        throw new NotImplementedException();
    }
}

using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.ClientApps;

public class ClientAppLogic : IDisposable
{
    public ClientAppLogic(IClientAppSourcesProvider appSourcesProvider, IUserActionInteractionProvider userActionInteractionProvider, IActionCenter actionCenter, ITokenProvider tokenProvider)
    {
    }

    public Task ProcessAsync()
    {
        throw new NotImplementedException();
    }

    public void ParseEntitlementToken(List<SiteEntitlements> siteEntitlements)
    {
        throw new NotImplementedException();
    }

    public void Dispose()
    {
        throw new NotImplementedException();
    }
}

using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.ClientApps;

/// <summary>
/// Keeps the action center's app shortcut store in step with the entitlements' app shortcuts and
/// the apps the sites' gateways announce. Changes are collected as they come and published on the
/// next ProcessAsync pass, which pushes the state to the UI.
/// </summary>
public class ClientAppLogic : IDisposable
{
    private readonly IClientAppSourcesProvider _appSourcesProvider;
    private readonly IUserActionInteractionProvider _userActionInteractionProvider;
    private readonly IActionCenter _actionCenter;
    private readonly ITokenProvider _tokenProvider;
    private List<AppShortcutContract> _shortcuts = new();
    private List<IClientAppSourceProvider> _sources = new();
    private volatile bool _changed;

    public ClientAppLogic(IClientAppSourcesProvider appSourcesProvider, IUserActionInteractionProvider userActionInteractionProvider, IActionCenter actionCenter, ITokenProvider tokenProvider)
    {
        _appSourcesProvider = appSourcesProvider;
        _userActionInteractionProvider = userActionInteractionProvider;
        _actionCenter = actionCenter;
        _tokenProvider = tokenProvider;
        _tokenProvider.OnEntitlementTokensUpdated += HandleEntitlementTokensUpdatedAsync;
    }

    public Task ProcessAsync()
    {
        if (_appSourcesProvider.AppSourceProvidersChanged(out var sources))
        {
            _sources = sources.ToList();
            _changed = true;
        }

        if (!_changed)
        {
            return Task.CompletedTask;
        }

        _changed = false;
        var store = new AppShortcutStore();
        store.Shortcuts.AddRange(_shortcuts);
        foreach (var (name, app) in _sources.SelectMany(source => source.Apps))
        {
            store.Apps[name] = app;
        }
        _actionCenter.AppShortcutStore = store;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The shortcuts of every entitlement, single and listed, in entitlement order.
    /// </summary>
    public void ParseEntitlementToken(List<SiteEntitlements> siteEntitlements)
    {
        _shortcuts = siteEntitlements
            .SelectMany(site => site.Entitlements)
            .SelectMany(entitlement => (entitlement.AppShortcuts ?? new()).Prepend(entitlement.AppShortcut))
            .OfType<AppShortcutContract>()
            .ToList();
        _changed = true;
    }

    private Task HandleEntitlementTokensUpdatedAsync(AuthorizationData? authorizationData)
    {
        if (authorizationData?.SiteEntitlements != null)
        {
            ParseEntitlementToken(authorizationData.SiteEntitlements);
        }
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        _tokenProvider.OnEntitlementTokensUpdated -= HandleEntitlementTokensUpdatedAsync;
        _actionCenter.AppShortcutStore = new AppShortcutStore();
    }
}

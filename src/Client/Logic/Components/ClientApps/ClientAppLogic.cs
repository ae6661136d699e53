using System.Collections.Concurrent;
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
/// next ProcessAsync pass, which pushes the state to the UI. Each shortcut is also a user action
/// the UI activates to launch it (see AppShortcut); it shows as processing from the launch until
/// the launch finds no handler or the UI deactivates or cancels it, and again when the app service
/// reports the app triggered.
/// </summary>
public class ClientAppLogic : IDisposable
{
    private readonly IClientAppSourcesProvider _appSourcesProvider;
    private readonly IUserActionInteractionProvider _userActionInteractionProvider;
    private readonly IActionCenter _actionCenter;
    private readonly ITokenProvider _tokenProvider;
    private readonly IAppLauncher _appLauncher;
    private readonly ConcurrentDictionary<string, AppShortcut> _shortcutActions = new();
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
        _appLauncher = (IAppLauncher)actionCenter;
        _appLauncher.OnAppTriggered += HandleAppTriggered;
        _actionCenter.OnAppShortcutLaunchedAsync += HandleAppShortcutLaunchedAsync;
    }

    public async Task ProcessAsync()
    {
        if (_appSourcesProvider.AppSourceProvidersChanged(out var sources))
        {
            _sources = sources.ToList();
            _changed = true;
        }

        if (!_changed)
        {
            return;
        }

        _changed = false;
        var store = new AppShortcutStore();
        store.Shortcuts.AddRange(_shortcuts);
        foreach (var (name, app) in _sources.SelectMany(source => source.Apps))
        {
            store.Apps[name] = app;
        }
        _actionCenter.AppShortcutStore = store;
        await UpdateShortcutActionsAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// One action per shortcut URL: the ones no longer offered go, new ones come up.
    /// </summary>
    private async Task UpdateShortcutActionsAsync()
    {
        var offered = _shortcuts.Where(shortcut => !string.IsNullOrEmpty(shortcut.Url)).DistinctBy(shortcut => shortcut.Url)
            .ToDictionary(shortcut => shortcut.Url!);
        foreach (var (url, action) in _shortcutActions.Where(pair => !offered.ContainsKey(pair.Key)))
        {
            _shortcutActions.TryRemove(url, out _);
            await _userActionInteractionProvider.RemoveRequestAsync(action).ConfigureAwait(false);
        }

        foreach (var (url, shortcut) in offered.Where(pair => !_shortcutActions.ContainsKey(pair.Key)))
        {
            var action = new AppShortcut(shortcut);
            action.OnActivateAsync += async () =>
            {
                await SetRunningAsync(action, true).ConfigureAwait(false);
                await _appLauncher.LaunchAsync(action.Url, "RPC").ConfigureAwait(false);
            };
            action.OnDeactivateAsync += () => SetRunningAsync(action, false);
            _shortcutActions[url] = action;
            await _userActionInteractionProvider.RequestNewInputAsync(action).ConfigureAwait(false);
        }
    }

    private Task SetRunningAsync(AppShortcut action, bool running)
    {
        return _userActionInteractionProvider.RequestNewInputAsync(action, inProgress: running);
    }

    private void HandleAppTriggered(string? id)
    {
        if (_shortcutActions.TryGetValue(id ?? "", out var action))
        {
            _ = SetRunningAsync(action, true);
        }
    }

    /// <summary>
    /// A launch nothing here could handle is over at once (the session shows the unsupported
    /// shortcut notice).
    /// </summary>
    private async Task HandleAppShortcutLaunchedAsync(string uri, string source, bool handled)
    {
        if (!handled && _shortcutActions.TryGetValue(uri, out var action))
        {
            await SetRunningAsync(action, false).ConfigureAwait(false);
        }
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
        _appLauncher.OnAppTriggered -= HandleAppTriggered;
        _actionCenter.OnAppShortcutLaunchedAsync -= HandleAppShortcutLaunchedAsync;
        _actionCenter.AppShortcutStore = new AppShortcutStore();
    }
}

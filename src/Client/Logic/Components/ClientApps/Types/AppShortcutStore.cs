using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.ClientApps.Types;

/// <summary>
/// The app shortcuts the user's entitlements offer and the apps the gateways announced, as the UI
/// lists them.
/// </summary>
public class AppShortcutStore
{
    public List<AppShortcutContract> Shortcuts { get; } = new();
    public Dictionary<string, AppContract> Apps { get; } = new();

    public void Clear()
    {
        Shortcuts.Clear();
        Apps.Clear();
    }
}

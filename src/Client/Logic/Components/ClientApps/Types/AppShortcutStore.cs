using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.ClientApps.Types;

/// <summary>
/// The app shortcuts the user's entitlements offer, as the UI lists them.
/// </summary>
public class AppShortcutStore
{
    public List<AppShortcutContract> Shortcuts { get; } = new();

    public void Clear()
    {
        Shortcuts.Clear();
    }
}

using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.ClientApps.Types;

/// <summary>
/// An app shortcut of the user's entitlements as the UI activates it: its id is the URL that
/// launching it opens, its message the shortcut's name, its source the group it is listed under.
/// It shows as processing while its app is being opened or runs.
/// </summary>
public class AppShortcut : Ui.ProviderActions.UserAction
{
    public AppShortcut(AppShortcutContract shortcut) : base(shortcut.Url!, shortcut.Name ?? shortcut.Url!, shortcut.GroupName)
    {
        Url = shortcut.Url!;
    }

    public string Url { get; }

    public event Func<Task>? OnActivateAsync;
    public event Func<Task>? OnDeactivateAsync;

    public override Task ActivateAsync() => OnActivateAsync.InvokeAsync();

    public override Task DeactivateAsync() => OnDeactivateAsync.InvokeAsync();

    public override string Type => "appShortcut";
}

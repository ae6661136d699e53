using Shared.Client.Logic.Components.Ui.Interfaces;

namespace Shared.Client.Logic.Components.ClientApps.Interfaces;

/// <summary>
/// Launches app shortcuts and reports what the app service says about them.
/// </summary>
public interface IAppLauncher
{
    event AppTriggeredDelegate? OnAppTriggered;
    event AppCancelledDelegate? OnAppCancelled;
    Task LaunchAsync(string uri, string source);
}

/*
 * The action center a session's logic uses. Actions are listed with RequestNewInputAsync and taken
 * away with RemoveRequestAsync, which can do so silently. Its events carry shortcut launches, web
 * and SAML links, state requests and message-of-the-day confirmations outward.
 */
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public interface IActionCenter : IActionCenterConsumer
    {
        event Func<string, string, bool, Task>? OnAppShortcutLaunchedAsync;
        event WeblinkActivatedDelegate? OnSendWeblink;
        event SamlLinkDelegate? OnSendSamlLink;
        event SendCurrentStateDelegate? OnSendCurrentState;
        event MessageOfTheDayConfirmedDelegate? OnMessageOfTheDayConfirmed;
        AppShortcutStore AppShortcutStore { get; set; }
        Task RequestNewInputAsync(IAction action);
        Task RemoveRequestAsync(IAction action, bool silent = false);
        Task CleanUpAsync();
    }
}

/*
 * Shows the message of the day at most once per distinct text. A MotdConsumable is skipped when
 * its text matches the last one seen or the settings mark it confirmed for that collective.
 * Otherwise any pending action with the same id is replaced by a new one. Processing the action
 * simply removes it.
 */
using System.Threading.Tasks;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Debug;

namespace Shared.Client.Logic.Components.UserAction;

public class MOTDHandler : UserActionLifeCycleHandler
{
    private readonly ISettingsManager _settingsManager;
    private string? _lastMessage;

    public MOTDHandler(UserActionLifeCycleLogic logic, ISettingsManager settingsManager) : base(logic)
    {
        _settingsManager = settingsManager;
    }

    public override async Task ConsumeAsync(IConsumable consumable, ConsumableProperties props)
    {
        if (consumable is not MotdConsumable motd) return;

        if (motd.Message == _lastMessage || _settingsManager.IsConfirmedMessageOfTheDay(motd.Collective, motd.Message))
        {
            Log.Info("Motd already shown. Ignoring.");
            return;
        }
        var motdAction = new MessageOfTheDayAction(motd.Collective, motd.Message)
        {
            ShowFullscreen = motd.ShowFullscreen,
        };

        // The older MOTD action with this id is removed first, so only one stays pending.
        if (Logic.GetActionWithLock(motdAction.Id, out var existingMotdAction))
        {
            await Logic.RemoveRequestAsync(existingMotdAction).ConfigureAwait(false);
        }

        // Recorded even for an empty message, which clears the old action without requesting a new
        // one.
        _lastMessage = motd.Message;
        if (!string.IsNullOrEmpty(motd.Message))
        {
            await RequestActionAsync(motdAction, props).ConfigureAwait(false);
        }
    }

    public override async Task ProcessAsync(IUserAction action)
    {
        if (action is MessageOfTheDayAction motdAction)
        {
            await Logic.RemoveRequestAsync(motdAction).ConfigureAwait(false);
        }
    }
}

/*
 * Exercises ActionCenter's pending consumer actions, using display-message actions that carry an
 * id, a text and a group id. A handler counts each notification that the pending actions changed.
 * The tests check that removing an action clears every action sharing its groups but marks only
 * that one Done. They also check that a request whose id matches a pending action merges its group
 * into that action, and that an unknown or silent removal sends no notification.
 */
using Client.Platform;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Xunit;

namespace Shared.Tests.Logic;

public class ActionCenterTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own center and counter.
    /// </summary>
    private readonly ActionCenter _center = new(new ShortcutHandler(false));
    /// <summary>
    /// Counts notifications that the pending consumer actions were updated.
    /// </summary>
    private int _updates;

    public ActionCenterTests()
    {
        _center.OnPendingConsumerActionsUpdatedAsync += () =>
        {
            _updates++;
            return Task.CompletedTask;
        };
    }

    [Fact]
    public async Task RemovingAnActionTakesItsWholeGroupAwayButFinishesOnlyIt()
    {
        var chosen = new DisplayMessageAction("otp", "Enter a code", "one-of");
        var sibling = new DisplayMessageAction("reason", "Give a reason", "one-of");
        var other = new DisplayMessageAction("message", "Hello", "another");
        foreach (var action in new[] { chosen, sibling, other })
        {
            await _center.RequestNewInputAsync(action);
        }
        // Each request notifies once.
        Assert.Equal(3, _updates);

        await _center.RemoveRequestAsync(chosen);

        // The sibling shares the "one-of" group and goes too; other, in "another", stays.
        Assert.Equal([other], _center.GetPendingConsumerActions());
        Assert.Equal(ActionState.Done, chosen.State);
        // The sibling is removed from the pending list but not finished.
        Assert.NotEqual(ActionState.Done, sibling.State);
        // The removal adds exactly one notification.
        Assert.Equal(4, _updates);
    }

    [Fact]
    public async Task AnActionWithAPendingIdJoinsTheGroupsOfThePendingOne()
    {
        var pending = new DisplayMessageAction("remedy", "Enter a code", "first");
        await _center.RequestNewInputAsync(pending);
        // This request reuses the pending id "remedy", so it is not added; its group "second" is
        // appended to the pending action's groups.
        await _center.RequestNewInputAsync(new DisplayMessageAction("remedy", "Enter a code", "second"));
        var inSecond = new DisplayMessageAction("reason", "Give a reason", "second");
        await _center.RequestNewInputAsync(inSecond);

        Assert.Equal(["first", "second"], pending.GroupIds);
        // inSecond is added normally, after the pending action.
        Assert.Equal([pending, inSecond], _center.GetPendingConsumerActions());

        await _center.RemoveRequestAsync(pending);
        // Removing pending now clears inSecond as well, since both belong to group "second".
        Assert.Empty(_center.GetPendingConsumerActions());
    }

    [Fact]
    public async Task AnUnknownActionIsIgnoredAndASilentRemovalFinishesWithoutNotifying()
    {
        var pending = new DisplayMessageAction("message", "Hello", "group");
        var unknown = new DisplayMessageAction("elsewhere", "Hello", "group");
        await _center.RequestNewInputAsync(pending);

        // The id "elsewhere" is not pending, so nothing is removed even though the group matches.
        await _center.RemoveRequestAsync(unknown);
        Assert.Equal([pending], _center.GetPendingConsumerActions());
        Assert.NotEqual(ActionState.Done, unknown.State);

        await _center.RemoveRequestAsync(pending, silent: true);
        Assert.Empty(_center.GetPendingConsumerActions());
        Assert.Equal(ActionState.Done, pending.State);
        // Only the request notified; neither removal did.
        Assert.Equal(1, _updates);
    }
}

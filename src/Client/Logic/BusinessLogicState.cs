/*
 * Defines the three business-logic states and their allowed transitions: idle may move anywhere,
 * setup only to profile, and profile only back to setup. The setup and profile states delegate
 * each pass back to BusinessLogic, while idle does nothing.
 */
using Shared.Base.Types;
using Shared.Client.Logic.Components.Setup;

namespace Shared.Client.Logic;

public abstract class BusinessLogicState : InternalState<BusinessLogic> {
    protected BusinessLogicState(BusinessLogic logic) : base(logic) {
    }
}

internal class IdleState : BusinessLogicState {
    public IdleState(BusinessLogic businessLogic) : base(businessLogic) {
    }
    
    /// <summary>
    /// Accepts any target, so both WaitForReady and HandleOnReady can leave idle.
    /// </summary>
    protected override bool IsValidTransition(IInternalState newState) => true;
    public override Task ProcessAsync(Time currentTime) {
        return Task.CompletedTask;
    }
    public override string ToString() => "idle";
}

internal class SetupState : BusinessLogicState {
    public SetupState(BusinessLogic businessLogic) : base(businessLogic) {
    }

    /// <summary>
    /// A queued SetupState arriving while already in setup is refused and discarded.
    /// </summary>
    protected override bool IsValidTransition(IInternalState newState) => newState is ProfileState;
    public override async Task ProcessAsync(Time currentTime) {
        await Logic.ProcessSetupAsync(currentTime);
    }

    public override string ToString() => "setup";
}

internal class ProfileState : BusinessLogicState {
    public ProfileState(BusinessLogic businessLogic) : base(businessLogic) {
    }
    /// <summary>
    /// The only way out of profile is back to setup.
    /// </summary>
    protected override bool IsValidTransition(IInternalState newState) => newState is SetupState;
    public override async Task ProcessAsync(Time currentTime) {
        await Logic.ProcessProfileAsync(currentTime);
    }
    public override string ToString() => "profile";
}

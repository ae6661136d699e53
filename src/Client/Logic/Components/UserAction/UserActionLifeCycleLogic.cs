using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.FIDO2;

namespace Shared.Client.Logic.Components.UserAction;

public class UserActionLifeCycleLogic : IRemedyConsumer, IUserActionInteractionProvider, IAsyncDisposable
{
    public UserActionLifeCycleLogic(IdentityProvider identityProvider, IActionCenter actionCenter, ControllerApi controllerApi, DeviceClaimsHandler deviceClaimsHandler, ProviderHandlerFactory providerHandlerFactory, Fido2Handler fido2Handler, ITokenProvider tokenProvider, ISettingsManager settingsManager, ControllerUrl controllerUrl)
    {
    }

    public Task ProcessAsync()
    {
        throw new NotImplementedException();
    }

    public Task ConsumeAsync(IConsumable consumable)
    {
        throw new NotImplementedException();
    }

    public Task ConsumeAsync(List<IConsumable> consumables)
    {
        throw new NotImplementedException();
    }

    public Task TokenRenewalResultAsync(ErrorMessage? details)
    {
        throw new NotImplementedException();
    }

    public Task RemoveRequestsAsync(Type actionType)
    {
        throw new NotImplementedException();
    }

    public Task RemoveRequestAsync(IUserAction action)
    {
        throw new NotImplementedException();
    }

    public Task RequestNewInputAsync(IUserAction action, bool inProgress = false)
    {
        throw new NotImplementedException();
    }

    public bool GetActionWithLock(string id, out IUserAction existingAction)
    {
        throw new NotImplementedException();
    }

    public void EnqueueAction(IUserAction action)
    {
        throw new NotImplementedException();
    }

    public void FinishUserActionListener()
    {
        throw new NotImplementedException();
    }

    public ProviderHandler CreateProviderHandler(IdentityProvider identityProvider)
    {
        throw new NotImplementedException();
    }

    public ProviderHandler? CreateProviderHandler(Guid providerId)
    {
        throw new NotImplementedException();
    }

    public bool InitializeOnBoardingOtpSeed(out IOtpSeed otpSeed)
    {
        throw new NotImplementedException();
    }

    public Task<PostAuthenticationResponse> ValidateOnBoardingOtpAsync(IOtpSeed seed, string otp, Func<bool> isCanceled)
    {
        throw new NotImplementedException();
    }

    public bool ValidateEnterPassword(EnterPasswordInfo info, out ErrorMessage errorMessage)
    {
        throw new NotImplementedException();
    }

    public ValueTask DisposeAsync()
    {
        throw new NotImplementedException();
    }
}

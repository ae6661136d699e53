using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Debug;
using Shared.FIDO2;
using Shared.Http.Exceptions;

namespace Shared.Client.Logic.Components.UserAction;

/// <summary>
/// The prompts of a logged-in session. It owns one handler per kind of prompt and hands every
/// consumable to them; the handler it is for puts up its user action in the action center. The
/// answers the UI submits are queued and handed to the handlers on the next ProcessAsync pass.
/// It keeps the actions it put up until they leave the action center (answered, cancelled, taken
/// down with their one-of group, confirmed by the UI). The gateways' remedies go when the claims
/// token they asked about expires, everything when the session logs out (DisposeAsync).
/// </summary>
public class UserActionLifeCycleLogic : IRemedyConsumer, IUserActionInteractionProvider, IAsyncDisposable
{
    private readonly IdentityProvider _identityProvider;
    private readonly IActionCenter _actionCenter;
    private readonly ControllerApi _controllerApi;
    private readonly ProviderHandlerFactory _providerHandlerFactory;
    private readonly Fido2Handler _fido2Handler;
    private readonly ITokenProvider _tokenProvider;
    private readonly List<UserActionLifeCycleHandler> _handlers;
    private readonly RenewTokenHandler _renewTokenHandler;
    private readonly PasswordRemedyHandler _passwordRemedyHandler;
    private readonly List<IUserAction> _shown = new();
    private readonly List<IUserAction> _queue = new();
    private readonly HashSet<string> _remedyIds = new();
    private readonly SemaphoreSlim _remedyGate = new(1, 1);
    private volatile bool _disposed;

    /// <summary>
    /// The controller's address is the one ControllerApi already talks to.
    /// </summary>
    public UserActionLifeCycleLogic(IdentityProvider identityProvider, IActionCenter actionCenter, ControllerApi controllerApi, DeviceClaimsHandler deviceClaimsHandler, ProviderHandlerFactory providerHandlerFactory, Fido2Handler fido2Handler, ITokenProvider tokenProvider, ISettingsManager settingsManager, ControllerUrl controllerUrl)
    {
        _identityProvider = identityProvider;
        _actionCenter = actionCenter;
        _controllerApi = controllerApi;
        _providerHandlerFactory = providerHandlerFactory;
        _fido2Handler = fido2Handler;
        _tokenProvider = tokenProvider;
        _renewTokenHandler = new RenewTokenHandler(this);
        _passwordRemedyHandler = new PasswordRemedyHandler(this);
        _handlers =
        [
            new OtpRemedyHandler(this),
            _passwordRemedyHandler,
            new ReasonRemedyHandler(this, deviceClaimsHandler),
            new DisplayMessageRemedyHandler(this),
            new MfaRenewalHandler(this),
            _renewTokenHandler,
            new MOTDHandler(this, settingsManager),
            new PasswordWarningRemedyHandler(this),
            new ProfileConfigurationUpdateHandler(this),
            new UnsupportedShortcutHandler(this)
        ];
        _tokenProvider.OnClaimsTokenExpired += HandleClaimsTokenExpired;
    }

    /// <summary>
    /// Hands the answers queued before this pass to the handlers. An answer to a prompt that is no
    /// longer up is dropped. A new answer clears the error the last one left; a handler's
    /// ErrorMessageException goes on the prompt.
    /// </summary>
    public async Task ProcessAsync()
    {
        List<IUserAction> answered;
        lock (_queue)
        {
            answered = _queue.ToList();
            _queue.Clear();
        }

        foreach (var action in answered.Where(IsShown))
        {
            action.ErrorMessage = null;
            foreach (var handler in _handlers)
            {
                try
                {
                    await handler.ProcessAsync(action).ConfigureAwait(false);
                }
                catch (ErrorMessageException e)
                {
                    action.ErrorMessage = e.ErrorMessage;
                    await RequestNewInputAsync(action).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// Every gateway of every site may send the same remedy at once, so remedies are taken one at
    /// a time: the later copies find their prompt up and only bring it forward again.
    /// </summary>
    public async Task ConsumeAsync(IConsumable consumable)
    {
        if (_disposed) return;

        if (consumable is not Remedy remedy)
        {
            await RouteAsync(consumable).ConfigureAwait(false);
            return;
        }

        await _remedyGate.WaitAsync().ConfigureAwait(false);
        try
        {
            lock (_remedyIds)
            {
                _remedyIds.Add(remedy.ActionIdentifier);
            }
            await RouteAsync(consumable).ConfigureAwait(false);
        }
        finally
        {
            _remedyGate.Release();
        }
    }

    /// <summary>
    /// The consumables held while no session logic existed; they are handed over, so the list is
    /// emptied.
    /// </summary>
    public async Task ConsumeAsync(List<IConsumable> consumables)
    {
        var held = consumables.ToList();
        consumables.Clear();
        foreach (var consumable in held)
        {
            await ConsumeAsync(consumable).ConfigureAwait(false);
        }
    }

    private async Task RouteAsync(IConsumable consumable)
    {
        var props = PropertiesOf(consumable);
        foreach (var handler in _handlers)
        {
            await handler.ConsumeAsync(consumable, props).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// A gateway's remedy comes to the front, named after the remedy, and may be dismissed; the
    /// gateway asks again when the user next needs it. A password warning may be dismissed. The
    /// rest show as their handlers set them.
    /// </summary>
    private static ConsumableProperties? PropertiesOf(IConsumable consumable)
    {
        var remedyProperties = consumable switch
        {
            RemedyOtp otp => otp.RemedyProperties,
            RemedyEnterPassword password => password.RemedyProperties,
            RemedyReason reason => reason.RemedyProperties,
            _ => null
        };
        return consumable switch
        {
            Remedy => new ConsumableProperties { ShowFullscreen = true, DisplayName = remedyProperties?.DisplayName, Dismissible = true },
            PasswordWarningConsumable => new ConsumableProperties { Dismissible = true },
            _ => null
        };
    }

    public Task TokenRenewalResultAsync(ErrorMessage? details)
    {
        return _renewTokenHandler.TokenRenewalResultAsync(details);
    }

    public async Task RemoveRequestsAsync(Type actionType)
    {
        foreach (var action in _actionCenter.GetPendingConsumerActions().OfType<IUserAction>().Where(actionType.IsInstanceOfType))
        {
            await RemoveRequestAsync(action).ConfigureAwait(false);
        }
    }

    public async Task RemoveRequestAsync(IUserAction action)
    {
        await _actionCenter.RemoveRequestAsync(action).ConfigureAwait(false);
        FinishUserActionListener();
    }

    /// <summary>
    /// Puts the action up, or pushes its changes when it is up already. Nothing goes up any more
    /// once the session has logged out.
    /// </summary>
    public async Task RequestNewInputAsync(IUserAction action, bool inProgress = false)
    {
        if (_disposed) return;

        action.Processing = inProgress;
        await _actionCenter.RequestNewInputAsync(action).ConfigureAwait(false);
        lock (_shown)
        {
            if (!_shown.Contains(action))
            {
                _shown.Add(action);
            }
        }
    }

    public bool GetActionWithLock(string id, out IUserAction existingAction)
    {
        lock (_shown)
        {
            existingAction = _shown.FirstOrDefault(action => action.Id == id)!;
            return existingAction != null;
        }
    }

    public bool IsShown(IUserAction action)
    {
        lock (_shown)
        {
            return _shown.Contains(action);
        }
    }

    /// <summary>
    /// An answer queued twice is handled once.
    /// </summary>
    public void EnqueueAction(IUserAction action)
    {
        lock (_queue)
        {
            if (!_queue.Contains(action))
            {
                _queue.Add(action);
            }
        }
    }

    /// <summary>
    /// Called whenever an action ended. Lets go of every action that has left the action center,
    /// also those removed with it as one group or by the UI directly, and stops their OTP checks.
    /// </summary>
    public void FinishUserActionListener()
    {
        var pending = _actionCenter.GetPendingConsumerActions();
        List<IUserAction> gone;
        lock (_shown)
        {
            gone = _shown.Where(action => !pending.Contains(action)).ToList();
            _shown.RemoveAll(gone.Contains);
        }

        foreach (var otpAction in gone.OfType<OtpAction>())
        {
            foreach (var handler in _handlers.OfType<OtpRemedyHandler>())
            {
                handler.Forget(otpAction);
            }
            _ = otpAction.StopTaskAsync();
        }
    }

    /// <summary>
    /// The handler for the session's own identity provider.
    /// </summary>
    public ProviderHandler CreateProviderHandler(IdentityProvider identityProvider)
    {
        return _providerHandlerFactory.CreateProviderHandler(identityProvider);
    }

    /// <summary>
    /// Guid.Empty is the session's identity provider. Another id is looked up at the controller; when
    /// it names the session's provider, that one (with what the user signed in with) answers the
    /// remedy. Null when the controller does not know the id or can't be asked.
    /// </summary>
    public ProviderHandler? CreateProviderHandler(Guid providerId)
    {
        if (providerId == Guid.Empty)
        {
            return CreateProviderHandler(_identityProvider);
        }

        try
        {
            var details = _controllerApi.FetchIdentityProviderById(providerId);
            var provider = details.Name == _identityProvider.Name
                ? _identityProvider
                : IdentityProvider.CreateDefaultProviderFromContract(details);
            return _providerHandlerFactory.CreateProviderHandler(provider, isRemedy: true);
        }
        catch (Exception e) when (e is HttpException or IOException or ErrorMessageException)
        {
            Log.Warn($"No identity provider '{providerId}' to answer the remedy with: {e.Message}");
            return null;
        }
    }

    public bool InitializeOtpSeed(Guid providerId, out IOtpSeed otpSeed)
    {
        return _controllerApi.InitializeOtpSeed(_identityProvider, providerId, out otpSeed);
    }

    public Task ValidateOtpAsync(OtpRequestInformation info, Func<bool> isCanceled)
    {
        return _controllerApi.ValidateOtpAsync(_identityProvider, info, isCanceled);
    }

    /// <summary>
    /// The authenticator's answer to the challenge, sent as the one-time password.
    /// </summary>
    public Task<string> AuthenticateFido2Async(FIDO2Otp seed, string? pin)
    {
        return _fido2Handler.AuthenticateAsync(seed, pin);
    }

    public bool InitializeOnBoardingOtpSeed(out IOtpSeed otpSeed)
    {
        try
        {
            otpSeed = _controllerApi.InitializeOnBoardingOtpSeed(_identityProvider);
            return otpSeed != null;
        }
        catch (ErrorMessageException e)
        {
            Log.Warn($"The on-boarding OTP could not be set up: {e.Message}");
            otpSeed = null!;
            return false;
        }
    }

    public Task<PostAuthenticationResponse> ValidateOnBoardingOtpAsync(IOtpSeed seed, string otp, Func<bool> isCanceled)
    {
        return _controllerApi.ValidateOnBoardingOtpAsync(_identityProvider, seed, otp, isCanceled);
    }

    public bool ValidateEnterPassword(EnterPasswordInfo info, out ErrorMessage errorMessage)
    {
        return _controllerApi.ValidateEnterPassword(info, out errorMessage);
    }

    private void HandleClaimsTokenExpired()
    {
        _ = ExpireRemediesAsync();
    }

    /// <summary>
    /// The remedies asked for a claim on the token that expired; the gateways ask again once it is
    /// renewed.
    /// </summary>
    private async Task ExpireRemediesAsync()
    {
        List<IUserAction> remedies;
        lock (_shown)
        {
            lock (_remedyIds)
            {
                remedies = _shown.Where(action => _remedyIds.Contains(action.Id)).ToList();
            }
        }

        foreach (var action in remedies)
        {
            Log.Info($"Remedy '{action.Id}' expired with the claims token.");
            await RemoveRequestAsync(action).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The session logged out: every prompt it put up goes, their checks are stopped, and late
    /// answers put nothing up again.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;

        _disposed = true;
        _tokenProvider.OnClaimsTokenExpired -= HandleClaimsTokenExpired;
        List<IUserAction> shown;
        lock (_shown)
        {
            shown = _shown.ToList();
        }

        foreach (var action in shown)
        {
            await RemoveRequestAsync(action).ConfigureAwait(false);
        }

        foreach (var otpAction in shown.OfType<OtpAction>())
        {
            await otpAction.StopTaskAsync().ConfigureAwait(false);
        }

        _renewTokenHandler.CleanUpProviderHandler();
        await _passwordRemedyHandler.CleanUpProviderHandlerAsync().ConfigureAwait(false);
    }
}

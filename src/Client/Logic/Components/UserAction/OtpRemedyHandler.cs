using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Types.Otp;

namespace Shared.Client.Logic.Components.UserAction;

public abstract class OtpRemedyHandler : UserActionLifeCycleHandler
{
    protected OtpRemedyHandler(UserActionLifeCycleLogic logic) : base(logic)
    {
    }

    protected Task<bool> InitializeOtpSeedAsync(OtpAction? action)
    {
        throw new NotImplementedException();
    }

    protected virtual bool InitializeOtpSeed(Guid providerId, out IOtpSeed otpSeed)
    {
        throw new NotImplementedException();
    }

    protected virtual Task ValidateOtpAsync(OtpRequestInformation otpInfo, OtpAction otpAction, Func<bool> isCanceled)
    {
        throw new NotImplementedException();
    }
}

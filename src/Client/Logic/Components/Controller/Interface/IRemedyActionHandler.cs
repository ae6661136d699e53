using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.Controller.Interface
{
    /// <summary>
    /// The controller calls that answer a remedy: an OTP, a password, or a request for logs.
    /// </summary>
    public interface IRemedyActionHandler
    {
        bool InitializeOtpSeed(IdentityProvider identityProvider, Guid providerId, out IOtpSeed otpSeed);
        Task ValidateOtpAsync(IdentityProvider identityProvider, OtpRequestInformation info, Func<bool> isCanceled);
        bool ValidateEnterPassword(EnterPasswordInfo info, out ErrorMessage errorMessage);
        Task UploadLogsAsync(string id, string hostname, string zipPath);
    }
}

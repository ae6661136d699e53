using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class OtpAction : UserAction
    {
        public OtpAction(string id, string message, RemedyProperties remedyProperties, string? groupId = null)
            : base(id, message, null, groupId)
        {
            RemedyProperties = remedyProperties;
        }

        public RemedyProperties RemedyProperties { get; }

        /// <summary>
        /// The code the user typed, or the PIN of the FIDO2 authenticator; null to start a push or
        /// FIDO2 check.
        /// </summary>
        public string? Otp { get; set; }

        public Task StopTaskAsync()
        {
            throw new NotImplementedException();
        }

        public override string Type => "otp";
    }
}

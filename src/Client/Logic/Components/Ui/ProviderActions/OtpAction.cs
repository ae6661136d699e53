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

        public Task StopTaskAsync()
        {
            throw new NotImplementedException();
        }

        public override string Type => "otp";
    }
}

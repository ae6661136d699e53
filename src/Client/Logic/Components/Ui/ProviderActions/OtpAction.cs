using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class OtpAction : UserAction
    {
        public OtpAction(string id, string message, RemedyProperties remedyProperties) : base(id, message, default!)
        {
        }

        public Task StopTaskAsync()
        {
            throw new NotImplementedException();
        }

        public override string Type { get; }
    }
}

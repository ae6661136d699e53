namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class PasswordWarningContract
    {
        public string Message { get; set; }
        public string Expires { get; set; }
    }
}

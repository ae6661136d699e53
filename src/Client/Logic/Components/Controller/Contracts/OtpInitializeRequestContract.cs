namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class OtpInitializeRequestContract
    {
        public string? UserPassword { get; set; }
        public string? ProviderId { get; set; }
    }
}

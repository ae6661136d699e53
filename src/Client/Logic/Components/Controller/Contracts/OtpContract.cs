namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class OtpContract
    {
        public string? ClaimSuffix { get; set; }
        public string? Otp { get; set; }
        public Guid ProviderId { get; set; }
    }
}

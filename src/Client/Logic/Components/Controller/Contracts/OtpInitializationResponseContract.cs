namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class OtpInitializationResponseContract
    {
        public string? Type { get; set; }
        public string? Secret { get; set; }
        public string? Barcode { get; set; }
        public string? OtpAuthUrl { get; set; }
        public string? InputType { get; set; }
        public string? ResponseMessage { get; set; }
        public string? State { get; set; }
        public int Timeout { get; set; }
        public bool SendPassword { get; set; }
        public string? Challenge { get; set; }
        public bool IsRegistrationFlow { get; set; }
    }
}

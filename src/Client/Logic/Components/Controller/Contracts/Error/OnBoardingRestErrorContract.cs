namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    public class OnBoardingRestErrorContract : RestErrorContract
    {
        public bool OtpRequired { get; set; }
        public string? OtpMessage { get; set; }
        public string? Username { get; set; }
    }
}

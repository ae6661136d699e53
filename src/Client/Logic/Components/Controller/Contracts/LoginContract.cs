namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class LoginContract
    {
        public string? OnBoardingCookie { get; set; }
        public OnBoardingOtp? Otp { get; set; }
    }
}

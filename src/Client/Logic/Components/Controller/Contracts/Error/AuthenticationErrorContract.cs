namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    public class AuthenticationErrorContract : RestErrorContract
    {
        public string? FailureType { get; set; }
    }
}

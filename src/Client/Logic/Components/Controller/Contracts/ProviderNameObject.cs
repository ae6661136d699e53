namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class ProviderNameObject
    {
        public string? RedirectUrl { get; set; }
    }
}

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class ProfileSettingsContract
    {
        public bool ControlledByAdmin { get; set; }
        public bool Force { get; set; }
    }
}

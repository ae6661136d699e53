namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Asks the user to accept a profile configuration pushed by the administrator.
    /// </summary>
    public class ProfileConfigurationUpdateAction : UserAction
    {
        private const string FixedId = "profile-configuration-update";

        public ProfileConfigurationUpdateAction() : base(FixedId, string.Empty, null)
        {
        }

        public override string Type => "profileConfigurationUpdate";
    }
}

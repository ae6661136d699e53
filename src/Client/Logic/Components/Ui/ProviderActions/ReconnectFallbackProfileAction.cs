namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Offers the user of a fallback session to try the profile group again.
    /// </summary>
    public class ReconnectFallbackProfileAction : UserAction
    {
        private const string FixedId = "reconnect-fallback-profile";

        public ReconnectFallbackProfileAction() : base(FixedId, string.Empty, null)
        {
        }

        public override string Type => "reconnectFallbackProfile";
    }
}

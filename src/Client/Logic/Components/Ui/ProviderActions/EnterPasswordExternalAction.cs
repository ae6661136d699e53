using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class EnterPasswordExternalAction : UserAction
    {
        public RemedyProperties RemedyProperties { get; }
        public string Name { get; }

        /// <summary>
        /// This type string distinguishes it from the other enter-password actions.
        /// </summary>
        public override string Type => STRING_TYPE;
        private const string STRING_TYPE = "enterPasswordExternal";
    }
}

/*
 * A user action of type enterPasswordExternal that carries a Name and remedy properties along with
 * its message; unlike the credentials variant, it has no property for an entered password.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class EnterPasswordExternalAction : UserAction
    {
        public RemedyProperties RemedyProperties { get; }
        public string Name { get; }

        public EnterPasswordExternalAction(string id, string name, string message, RemedyProperties remedyProperties, string groupId)
            : base(id, message, null, groupId)
        {
            Name = name;
            RemedyProperties = remedyProperties;
        }

        public override string Type => STRING_TYPE;
        private const string STRING_TYPE = "enterPasswordExternal";
    }
}

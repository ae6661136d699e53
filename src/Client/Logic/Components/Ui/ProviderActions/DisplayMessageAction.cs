/*
 * A user action of type displayMessage that only carries a message to show; ToString prints just
 * that message.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class DisplayMessageAction : UserAction
    {
        public DisplayMessageAction(string id, string message, string groupId) : base(id, message, null, groupId)
        {

        }

        public override string ToString()
        {
            return $"Message: {Message}";
        }

        public override string Type => STRING_TYPE;
        private const string STRING_TYPE = "displayMessage";
    }

}

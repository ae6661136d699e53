/*
 * A user action of type messageOfTheDay that holds a message for a collective; every instance uses
 * the same fixed id.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class MessageOfTheDayAction : UserAction
    {
        public readonly string Collective;
        private const string FixedId = "message-of-the-day";

        public MessageOfTheDayAction(string collective, string message) : base(FixedId, message, null)
        {
            Collective = collective;
        }

        public override string ToString()
        {
            return $"Message: {Message}";
        }

        public override string Type => STRING_TYPE;
        private const string STRING_TYPE = "messageOfTheDay";
    }
}

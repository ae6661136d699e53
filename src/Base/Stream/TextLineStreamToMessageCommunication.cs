using Shared.Base.Stream.Interfaces;

namespace Shared.Base.Stream;

public class TextLineStreamToMessageCommunication : ITextMessageCommunication
{
    public TextLineStreamToMessageCommunication(ICommunication communication)
    {
    }
}

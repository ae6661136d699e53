namespace Shared.Base.Stream.Interfaces;

/// <summary>
/// Opens the text message channel that carries one site's gateway control channel.
/// </summary>
public interface ITextMessageCommunicationFactory
{
    ITextMessageCommunication Create(string siteId);
}

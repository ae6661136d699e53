/*
 * Declares a factory whose Create hands back a text-message communication.
 */
using Shared.Base.Stream.Interfaces;

namespace Shared.Service.Interfaces;

public interface ITextCommunicationFactory
{
	ITextMessageCommunication Create();
}

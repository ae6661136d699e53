namespace Shared.Base.Stream.Interfaces;

public interface ICommunication : IDisposable
{
}

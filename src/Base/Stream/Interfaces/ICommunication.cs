namespace Shared.Base.Stream.Interfaces;

/// <summary>
/// One open byte connection, such as an accepted socket. Disposing it closes the connection.
/// </summary>
public interface ICommunication : IDisposable
{
    System.IO.Stream Stream { get; }
}

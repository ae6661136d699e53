namespace Shared.Base.Exceptions;

/// <summary>
/// The gateway has no session for this client, so the client logs in again.
/// </summary>
public class SessionNotFoundException : Exception
{
    public SessionNotFoundException() : base("Session not found.")
    {
    }
}

namespace Shared.Client.Logic.Components.ControlChannel.Types;

/// <summary>
/// A gateway's notice that the token with this id is revoked, effective in TimeLeft seconds.
/// </summary>
public class TokenRevocation
{
    public TokenRevocation(string id, string reason, int timeLeft)
    {
        Id = id;
        Reason = reason;
        TimeLeft = timeLeft;
    }

    public string Id { get; }
    public string Reason { get; }
    public int TimeLeft { get; }
}

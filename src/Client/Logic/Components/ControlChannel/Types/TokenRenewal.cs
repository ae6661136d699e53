namespace Shared.Client.Logic.Components.ControlChannel.Types;

/// <summary>
/// A gateway's notice that the token with this id must be renewed within TimeLeft seconds.
/// </summary>
public class TokenRenewal
{
    public TokenRenewal(string id, int timeLeft)
    {
        Id = id;
        TimeLeft = timeLeft;
    }

    public string Id { get; }
    public int TimeLeft { get; }
}

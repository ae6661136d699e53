namespace Shared.Client.Logic.Components.ControlChannel.Types;

public class TokenRevocation
{
    public TokenRevocation(string id, string reason, int timeLeft)
    {
    }
}

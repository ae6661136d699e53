namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class TokenRenewalNotificationContract
{
    public string Id { get; set; }
    public int TimeLeft { get; set; }
}

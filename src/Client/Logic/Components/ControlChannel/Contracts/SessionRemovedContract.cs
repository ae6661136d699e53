namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class SessionRemovedContract
{
    public string Reason { get; set; }
}

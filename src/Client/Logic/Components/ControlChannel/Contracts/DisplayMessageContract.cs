namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class DisplayMessageContract
{
    public string Message { get; set; }
    public string ActionIdentifier { get; set; }
}

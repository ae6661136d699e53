namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class SendLogsContract
{
    public string Id { get; set; }
    public string Hostname { get; set; }
}

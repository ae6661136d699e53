namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class OneOfActionContract
{
    public string Type { get; set; }
    public string Message { get; set; }
    public string ActionIdentifier { get; set; }
    public string ClaimSuffix { get; set; }
    public string ProviderId { get; set; }
}

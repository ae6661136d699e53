namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class RemedyContract
{
    public string ProviderId { get; set; }
    public string Message { get; set; }
    public string ClaimSuffix { get; set; }
    public string ActionIdentifier { get; set; }
    public string? Name { get; set; }
    public string DisplayName { get; set; }
}

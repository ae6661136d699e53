/*
 * What a remedy asks for: the claim suffix, the identity provider that answers it and the name its
 * prompt shows.
 */
namespace Shared.Client.Logic.Components.UserAction.Types;

public class RemedyProperties
{
    /// <summary>
    /// Leaves all three values unset: both strings null and ProviderId Guid.Empty.
    /// </summary>
    public RemedyProperties()
    {
    }

    public RemedyProperties(string claimSuffix, Guid providerId, string displayName)
    {
        ClaimSuffix = claimSuffix;
        ProviderId = providerId;
        DisplayName = displayName;
    }

    public RemedyProperties(string claimSuffix, string providerId, string displayName)
    {
        ClaimSuffix = claimSuffix;
        // An id that does not parse, such as "abc", becomes Guid.Empty, which
        // CreateProviderHandler takes as the session's own identity provider.
        ProviderId = Guid.TryParse(providerId, out var id) ? id : Guid.Empty;
        DisplayName = displayName;
    }

    public string ClaimSuffix { get; }
    public Guid ProviderId { get; }
    public string DisplayName { get; }

    public override string ToString()
    {
        return $"ClaimSuffix: {ClaimSuffix}, ProviderId: {ProviderId}, DisplayName: {DisplayName}";
    }
}

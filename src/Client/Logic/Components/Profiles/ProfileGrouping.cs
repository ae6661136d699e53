namespace Shared.Client.Logic.Components.Profiles;

/// <summary>
/// The failover group a profile belongs to, and its weight within the group.
/// </summary>
public class ProfileGrouping
{
    public ProfileGrouping(string name, int weight)
    {
        Name = name;
        Weight = weight;
    }

    public string Name { get; }
    public int Weight { get; }
}

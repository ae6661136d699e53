namespace Shared.Client.Logic.Components.Profiles;

public class ProfileGrouping
{
    public int Weight { get; }
}

namespace Shared.Client.DeviceClaims;

public class Os
{
    public Os(string? name, string? family, string? version, string? type, string? architecture, string? machineName)
    {
        Name = name;
        Version = version;
    }

    public string? Name { get; }
    public string? Version { get; }
}

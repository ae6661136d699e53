/*
 * Holds six nullable strings that are set only through the constructor and have no setters, so an
 * instance never changes after it is built.
 */
namespace Shared.Client.DeviceClaims;

/// <summary>
/// The operating system as a system-information provider reports it.
/// </summary>
public class Os
{
    /// <summary>
    /// Each argument goes to the property of the same name, in the order the properties are
    /// declared.
    /// </summary>
    public Os(string? name, string? family, string? version, string? type, string? architecture, string? machineName)
    {
        Name = name;
        Family = family;
        Version = version;
        Type = type;
        Architecture = architecture;
        MachineName = machineName;
    }

    public string? Name { get; }
    public string? Family { get; }
    public string? Version { get; }
    public string? Type { get; }
    public string? Architecture { get; }
    public string? MachineName { get; }
}

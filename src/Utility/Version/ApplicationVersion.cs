/*
 * Holds an application name and version string; Current prefers an injected VersionFetcher and
 * otherwise reads the entry assembly.
 */
using System.Reflection;

namespace Shared.Utility.Version;

public class ApplicationVersion
{
    public ApplicationVersion(string name, string version)
    {
        Name = name;
        this.Version = version;
    }

    public string Name { get; }
    public string Version { get; }

    public static IAppVersionFetcher VersionFetcher { get; set; }

    public override string ToString()
    {
        return Name + " " + Version;
    }

    public static ApplicationVersion Current()
    {
        // A fetcher assigned to the static property overrides the assembly lookup for every later
        // call.
        if (VersionFetcher != null)
        {
            return VersionFetcher.Version();
        }

        var entryAssembly = Assembly.GetEntryAssembly();
        // GetEntryAssembly can return null, for example when called from unmanaged code; a fixed
        // name with version 0.0.0 is used in that case.
        if (entryAssembly == null)
        {
            return new ApplicationVersion("Evsatix SDP Service", "0.0.0");
        }

        // Version is null when the attribute is missing. Name is the assembly's simple name.
        var version = entryAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        return new ApplicationVersion(entryAssembly.GetName().Name, version);
    }
}

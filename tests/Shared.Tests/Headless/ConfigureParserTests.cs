/*
 * Builds a configure parser and a configurator manager over one fresh temporary data folder, then
 * checks field-by-field validation of configuration requests. Each given field yields a result
 * with a message and a success flag. A refused field leaves its stored value in place, and an
 * empty request or a removal with nothing stored is refused.
 */
using Client;
using Client.Platform;
using Shared.Service.Configurator;
using Shared.Service.Configurator.Contracts;
using Xunit;

namespace Shared.Tests.Headless;

public class ConfigureParserTests
{
    /// <summary>
    /// Each call uses a new temporary folder, so no test sees another's stored configuration.
    /// </summary>
    private static (ConfigureParser, ConfiguratorManager) Create()
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        var settings = new SettingsManager(data, isService: true, isWeb: false);
        var manager = new ConfiguratorManager(data, settings, new SecureStorage(data));
        return (new ConfigureParser(manager), manager);
    }

    [Fact]
    public void RefusesEmptyFieldsBadLinksAndMissingFilesAndKeepsTheStoredValues()
    {
        var (parser, manager) = Create();
        // A valid first configuration gives stored values to compare against after the refused
        // request.
        parser.ParseConfigureParams(new ConfigurationContract
            { ProfileLink = "https://controller.test/abc", Username = "alice", Password = "secret" });

        var results = parser.ParseConfigureParams(new ConfigurationContract
        {
            ProfileLink = "https://controller.test/<script>", Username = " ", Password = "other",
            AuthenticationCertificatePath = "/no/such/file.p12", LogLevel = "Verbose"
        });

        // Five fields are given and five results come back, in the order the fields are listed
        // here.
        Assert.Equal([
            "profileLink is not a profile link.", "username is empty.", "password is set.",
            "authenticationCertificatePath names no file.", "logLevel is not a log level."
        ], results.Select(result => result.Response));
        // Only the password is accepted; the other four fields are refused.
        Assert.Equal([false, false, true, false, false], results.Select(result => result.Success));
        var stored = parser.GetConfig(false);
        Assert.Equal("https://controller.test/abc", stored.ProfileLink);
        Assert.Equal("alice", stored.Username);
        // The refused "Verbose" level stores nothing, so the log level stays null.
        Assert.Null(stored.LogLevel);
        // Reloading reads the stored configuration back, so the accepted password shows up through
        // GetCredentials.
        manager.ReloadConfiguration();
        Assert.Equal("other", manager.GetCredentials()!.Password);
        Assert.Null(parser.GetConfig(true).Username);
    }

    [Fact]
    public void RefusesARequestWithoutParametersAndARemovalWithoutConfiguration()
    {
        var (parser, _) = Create();

        // A request with no fields set gives exactly one failing result rather than none.
        var result = Assert.Single(parser.ParseConfigureParams(new ConfigurationContract()));
        Assert.False(result.Success);
        Assert.Equal("No configuration parameter was given.", result.Response);
        // Nothing was ever stored here, so a removal fails.
        Assert.False(parser.RemoveConfig().Success);
    }
}

/*
 * Tests the profile jobs by sending the UI's contract logics through TestClient, which builds the
 * app configuration and logic factory from parsed options on a data folder and counts the state
 * pushes to the UI. Each test gets a new temporary folder, so profiles, CA certificates and
 * credentials are shared only by clients and settings managers built on that same folder. Building
 * a second TestClient or SettingsManager on a folder reads what the first one saved. Link makes a
 * profile URL from a CA fingerprint and a provider name. Profile selection runs only when a test
 * calls ProcessProfileAsync on business logic created with waitForReady set to false.
 */
using System.Buffers.Text;
using System.Text;
using Client;
using Client.Platform;
using Shared.Base.Types;
using Shared.Client.App.Configuration;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Factory;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Shared.Tests.Controller;
using Xunit;

namespace Shared.Tests.ProfileSetup;

/// <summary>
/// The profile jobs as the UI asks for them: the contract logics on the status provider of a
/// client built as the start builds it, against the controller stand-in.
/// </summary>
public class SetupTests(StandInFixture fixture) : IClassFixture<StandInFixture>
{
    /// <summary>
    /// The class fixture shares one StandIn across the tests here, so its port and CA are the same
    /// in each test.
    /// </summary>
    private ControllerStandIn.StandIn StandIn => fixture.StandIn;

    [Fact]
    public async Task AddingAProfileFromALinkKeepsItAndItsCaForTheNextStart()
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        var client = new TestClient(data);

        var response = await client.CallAsync(new SetMimeUrlContractLogic(new UrlContract { Url = StandIn.ProfileLink("local") }));

        Assert.True(response.Success, response.Error);
        var profile = Assert.Single(client.StatusProvider.Profiles);
        Assert.Equal("Stand-in local", profile.Name);
        // Pushes counts OnSendCurrentState events, so a value above zero shows that adding the
        // profile told the UI.
        Assert.True(client.Pushes > 0);
        // The CA stored under the host "localhost" must be the StandIn's CA, compared by its
        // lowercase SHA-256 thumbprint.
        Assert.Equal(StandIn.Pki.CaFingerprint,
            client.AppConfig.SecureStorage.FetchCaCertificate("localhost", false)!.GetSha256ThumbprintLower());

        // A second link of the same controller has to name the CA that is stored for it.
        var wrong = await client.CallAsync(new SetMimeUrlContractLogic(new UrlContract { Url = Link("corp-saml", new string('0', 64)) }));
        Assert.Equal(DisplayMessages.InvalidCertificateError, wrong.Error);

        // A new client on the same folder reads its profiles only from disk, so this checks what
        // the next start would see.
        var restarted = new TestClient(data);
        var kept = Assert.Single(restarted.StatusProvider.Profiles);
        Assert.Equal((profile.ExtractedId, "Stand-in local", StandIn.Pki.CaFingerprint),
            (kept.ExtractedId, kept.Name, kept.CaFingerprint));
        Assert.Equal("local", kept.IdentityProvider.Name);
    }

    /// <summary>
    /// Checking a link keeps nothing, neither for a good link nor for a refused one.
    /// </summary>
    [Theory]
    [InlineData("good", null)]
    [InlineData("wrong fingerprint", "DisplayMessages.InvalidCertificateError")]
    [InlineData("no profile in it", "DisplayMessages.InvalidControllerUrl")]
    [InlineData("unsafe", "errorMessage.empowerLogin.unsupportedUrl")]
    public async Task ValidatingALinkAnswersWhyItIsRefused(string link, string? error)
    {
        var client = new TestClient(Directory.CreateTempSubdirectory().FullName);
        // "no profile in it" puts Base64Url text that is not JSON in the path. The default case
        // puts angle brackets in the path, which is refused as an unsupported URL.
        var url = link switch
        {
            "good" => StandIn.ProfileLink("local"),
            "wrong fingerprint" => Link("local", new string('0', 64)),
            "no profile in it" => $"https://localhost:{StandIn.Port}/{Base64Url.EncodeToString("not json"u8)}",
            _ => $"https://localhost:{StandIn.Port}/a/<b>"
        };

        var response = await client.CallAsync(new ValidateUrlContractLogic(new UrlContract { Url = url }));

        Assert.Equal(error == null, response.Success);
        // InlineData holds resource keys, which are localized here to match the text in the
        // response. A good link expects no error.
        Assert.Equal(error == null ? null : I18NHelper.Localize(error), response.Error);
        Assert.Empty(client.StatusProvider.Profiles);
        // No CA is stored for localhost either, so validating a link writes nothing to secure
        // storage.
        Assert.Null(client.AppConfig.SecureStorage.FetchCaCertificate("localhost", false));
    }

    /// <summary>
    /// Adding a profile selects nothing; the switch itself runs in the session loop, and the call
    /// queues it and marks it as running.
    /// </summary>
    [Fact]
    public async Task SwitchingSelectsTheProfileAndStartsTheSwitch()
    {
        var client = new TestClient(Directory.CreateTempSubdirectory().FullName);
        await client.CallAsync(new SetMimeUrlContractLogic(new UrlContract { Url = StandIn.ProfileLink("local") }));
        await client.CallAsync(new SetMimeUrlContractLogic(new UrlContract { Url = StandIn.ProfileLink("corp-saml") }));
        var saml = client.StatusProvider.Profiles.Single(p => p.Name == "Stand-in corp-saml");
        // Adding two profiles by link still leaves no profile selected.
        Assert.Null(client.StatusProvider.SelectedProfile);

        var response = await client.CallAsync(new SetProfileContractLogic(new SetProfileContract { Profile = saml.ExtractedId }));

        Assert.True(response.Success);
        Assert.Equal(saml, client.StatusProvider.SelectedProfile);
        Assert.True(client.StatusProvider.ProfileSelectionOngoing);
        // The call records the switch in AppSettings.LastProfileSwitch with the status Switching,
        // before any session pass has run.
        Assert.Equal(Shared.Client.App.ProfileSwitching.Switching, client.StatusProvider.AppSettings.LastProfileSwitch.SwitchingStatus);
    }

    /// <summary>
    /// Giving the link of a profile again leaves it as it is: its session stays the selected one,
    /// and the settings keep its group, weight and remembered sign-in.
    /// </summary>
    [Fact]
    public async Task GivingTheLinkOfAProfileAgainKeepsIt()
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        await new TestClient(data).CallAsync(new SetMimeUrlContractLogic(new UrlContract { Url = StandIn.ProfileLink("local") }));
        var settings = new SettingsManager(data, isService: false, isWeb: false);
        // Group, weight and remembered sign-in are changed straight in the stored settings. If
        // giving the link again overwrote the profile, the check at the end would fail.
        settings.Profiles = settings.Profiles.Select(p => { (p.Group, p.Weight, p.RememberMe) = ("g", 3, true); return p; }).ToList();
        var client = new TestClient(data);
        var businessLogic = client.Factory.CreateBusinessLogic(waitForReady: false);
        // One pass selects the profile and builds its session, which gives objects to compare by
        // reference later.
        await businessLogic.ProcessProfileAsync(Time.GetTimeInSecondsSinceStart());
        var (selected, session) = (client.StatusProvider.SelectedProfile, client.StatusProvider.ActionCenter);

        var response = await client.CallAsync(new SetMimeUrlContractLogic(new UrlContract { Url = StandIn.ProfileLink("local") }));
        await businessLogic.ProcessProfileAsync(Time.GetTimeInSecondsSinceStart());

        Assert.True(response.Success, response.Error);
        // Assert.Same needs the same instances, so the session was neither rebuilt nor reselected.
        Assert.Same(selected, client.StatusProvider.SelectedProfile);
        Assert.Same(session, client.StatusProvider.ActionCenter);
        var stored = Assert.Single(new SettingsManager(data, isService: false, isWeb: false).Profiles);
        Assert.Equal(("g", 3, true), (stored.Group, stored.Weight, stored.RememberMe));
    }

    [Fact]
    public async Task RemovingAProfileDropsItAndItsCredentialsForGood()
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        var client = new TestClient(data);
        await client.CallAsync(new SetMimeUrlContractLogic(new UrlContract { Url = StandIn.ProfileLink("local") }));
        await client.CallAsync(new SetMimeUrlContractLogic(new UrlContract { Url = StandIn.ProfileLink("corp-saml") }));
        var local = client.StatusProvider.Profiles.Single(p => p.Name == "Stand-in local");
        // The credentials are stored under the profile's ExtractedId, the key that HasCredentials
        // checks after the removal.
        client.AppConfig.SecureStorage.StoreCredentials(new Credentials("alice", new SecureBytes("alice-password"u8.ToArray())), local.ExtractedId);

        var response = await client.CallAsync(new RemoveProfileContractLogic(new SetProfileContract { Profile = local.ExtractedId }));

        Assert.True(response.Success);
        Assert.Equal("Stand-in corp-saml", Assert.Single(client.StatusProvider.Profiles).Name);
        Assert.False(client.AppConfig.SecureStorage.HasCredentials(local.ExtractedId));
        // A client built again on the folder still sees only one profile, so the removal was saved
        // and not just held in memory.
        Assert.Equal("Stand-in corp-saml", Assert.Single(new TestClient(data).StatusProvider.Profiles).Name);
    }

    private string Link(string provider, string caFingerprint)
    {
        // The provider name and fingerprint go into the JSON unescaped, so they must be plain
        // strings with no quotes.
        var json = $"{{\"caFingerprint\":\"{caFingerprint}\",\"identityProviderName\":\"{provider}\"}}";
        // The profile data is the URL path: UTF-8 JSON encoded as URL-safe Base64, after the
        // StandIn's host and port.
        return $"https://localhost:{StandIn.Port}/{Base64Url.EncodeToString(Encoding.UTF8.GetBytes(json))}";
    }

    /// <summary>
    /// A client as the start builds it on a data folder, and the UI's way in.
    /// </summary>
    internal sealed class TestClient
    {
        private readonly EmpowerIncomingContractLogic _incoming;

        public TestClient(string data, string variant = "full")
        {
            // The variant defaults to "full". SessionTests passes "web" for the web reload
            // behaviour.
            var options = ClientOptions.Parse(["--port", "0", "--data", data, "--variant", variant]);
            AppConfig = ClientStart.CreateAppConfiguration(options);
            Factory = ClientStart.CreateLogicFactory(options, AppConfig);
            // Every UI call in these tests goes through this one incoming contract logic, which
            // runs on the factory's status provider.
            _incoming = new EmpowerIncomingContractLogic(Factory.StatusProvider);
            Factory.StatusProvider.OnSendCurrentState += () => Pushes++;
        }

        public AppConfiguration AppConfig { get; }
        public LogicFactory Factory { get; }
        public Shared.Client.Logic.Components.Ui.StatusProvider StatusProvider => Factory.StatusProvider;
        public int Pushes { get; private set; }

        public async Task<ResponseContract> CallAsync<TContract>(IIncomingContractLogic<TContract> contractLogic)
        {
            // Each contract logic used here is expected to answer with a ResponseContract. Any
            // other result type would make this cast throw.
            return (ResponseContract)await _incoming.ContractResponseAsync(contractLogic);
        }
    }
}

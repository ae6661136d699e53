using System.Security.Cryptography;
using Shared.Client.Logic.Components.Setup;

namespace Shared.Client.App;

/// <summary>
/// The user's choices and client state that the UI shows, beside the setup. The crypto key is new
/// for every start, so what it protects lives only as long as the process.
/// </summary>
public class AppSettings
{
    public AppSettings(Setup setup)
    {
        Setup = setup;
    }

    public Setup Setup { get; }
    public ClientType ClientType { get; set; }
    public bool AutoStart { get; set; }
    public bool AutoSaml { get; set; }
    public bool PinCaching { get; set; }
    public bool NoIntroMessage { get; set; }
    public string? BrowserHost { get; set; }
    public byte[] CryptoKey { get; } = RandomNumberGenerator.GetBytes(32);
    public UpdateClientData UpdateClientData { get; } = new();
    public SwitchingProfileInformation LastProfileSwitch { get; set; } = new();
}

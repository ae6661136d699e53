using Shared.Client.Logic.Components.Setup;

namespace Shared.Client.App;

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
    public byte[] CryptoKey { get; }
    public UpdateClientData UpdateClientData { get; }
    public SwitchingProfileInformation LastProfileSwitch { get; set; }
}

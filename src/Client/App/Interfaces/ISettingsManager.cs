using Shared.Client.App.Configuration;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Profiles;

namespace Shared.Client.App.Interfaces;

public interface ISettingsManager
{
    string ScriptsPath { get; }

    /// <summary>
    /// The user certificates to sign in with: a PKCS#12 file or a folder of them.
    /// </summary>
    string CertificatesPath { get; }
    string Profile { get; set; }
    /// <summary>
    /// The profile link a configurator gave the service (null elsewhere), read by SetupLogic.RetrieveSetupAsync.
    /// </summary>
    string? ProfileLink { get; }
    bool IsService { get; }
    bool IsWeb { get; }
    bool ProtectionProfileMode { get; }
    /// <summary>
    /// Whether the UI enforces User Approval Mode, as an administrator set it.
    /// </summary>
    bool UserApprovalMode { get; }
    bool UseSafariForAuthentication { get; }
    bool HasPendingVersionUpdate { get; set; }
    bool AutoStart { get; set; }
    bool AutoSaml { get; set; }
    bool PinCaching { get; set; }
    bool NoIntroMessage { get; set; }
    IReadOnlyList<string> ProfilesControlledByAdminCollectives { get; set; }
    IReadOnlyList<StoredProfile> Profiles { get; set; }
    TimeoutSettings TimeoutSettings { get; }
    UiControllerSettingsContract UiControllerSettings { set; }
    void AddOrUpdateConfirmedMessageOfTheDay(string collective, string message);
    bool IsConfirmedMessageOfTheDay(string collective, string message);
    /// <summary>
    /// Takes the settings as they are stored now.
    /// </summary>
    void Reload();
    void Wipe();
}

/*
 * Builds the whole client state that the UI is sent. FromStatusProvider reads the status provider,
 * its app settings and its session details handler, and maps them into this contract and into the
 * profile, site and settings contracts below. Enum values go out as their names through ToString,
 * and the lists of profiles, pending actions and sites are built with Select and ToList.
 * Collections and non-nullable strings start empty, so a member that nothing fills still
 * serializes as an empty value rather than null.
 */
using System.Text.Json.Serialization;
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Profiles;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Resources;
using Shared.Client.Vpn;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
    /// <summary>
    /// The client's whole state as the status provider exposes it, pushed to the UI as
    /// "sendCurrentState" whenever it changes. Before any session exists the session parts hold
    /// their defaults: status Idle, no actions, sites or entitlements.
    /// </summary>
    public class StateContract
    {
        /// <summary>
        /// The ConnectionStatus enum's name through ToString, so the UI compares strings, for
        /// example "Idle" before any session.
        /// </summary>
        [JsonPropertyName("connectionStatus")]
        public string ConnectionStatus { get; init; } = "";

        [JsonPropertyName("suspended")]
        public bool Suspended { get; init; }

        /// <summary>
        /// One entry per profile of the status provider; a null profile list gives an empty list
        /// rather than null.
        /// </summary>
        [JsonPropertyName("profiles")]
        public List<ProfileContract> Profiles { get; init; } = new();

        /// <summary>
        /// The selected profile's ExtractedId, which is the same value as that profile's
        /// ProfileContract.Id, or null when no profile is selected.
        /// </summary>
        [JsonPropertyName("currentProfile")]
        public string? CurrentProfile { get; init; }

        /// <summary>
        /// "Switching" while a profile switch runs, then "Done"; null before the first switch.
        /// </summary>
        [JsonPropertyName("profileSwitching")]
        public string? ProfileSwitching { get; init; }

        /// <summary>
        /// The pending consumer actions the status provider reports, each mapped by
        /// PendingActionContract.FromAction.
        /// </summary>
        [JsonPropertyName("pendingActions")]
        public List<PendingActionContract> PendingActions { get; init; } = new();

        [JsonPropertyName("sessionDetails")]
        public SessionDetailsContract SessionDetails { get; init; } = new();

        [JsonPropertyName("sites")]
        public List<SiteContract> Sites { get; init; } = new();

        /// <summary>
        /// The total over all of the session's site entitlements: two sites holding 3 and 4
        /// entitlements give 7, and no sites give 0, because Sum over an empty sequence is 0.
        /// </summary>
        [JsonPropertyName("entitlementsCount")]
        public int EntitlementsCount { get; init; }

        [JsonPropertyName("appShortcuts")]
        public List<AppShortcutContract> AppShortcuts { get; init; } = new();

        /// <summary>
        /// The apps the gateways announced ("app-update"), by name.
        /// </summary>
        [JsonPropertyName("apps")]
        public Dictionary<string, AppContract> Apps { get; init; } = new();

        [JsonPropertyName("settings")]
        public SettingsContract Settings { get; init; } = new();

        /// <summary>
        /// Always present: with no controller settings, every policy value is "ControlledByUser".
        /// </summary>
        [JsonPropertyName("controllerSettings")]
        public UiControllerSettingsContract ControllerSettings { get; init; } = new();

        [JsonPropertyName("helpUrl")]
        public string? HelpUrl { get; init; }

        /// <summary>
        /// Null when the app settings hold no update data.
        /// </summary>
        [JsonPropertyName("update")]
        public UpdateClientData? Update { get; init; }

        [JsonPropertyName("hasPendingVersionUpdate")]
        public bool HasPendingVersionUpdate { get; init; }

        /// <summary>
        /// Reads the provider and maps it in one pass. Each call returns a new contract, so a later
        /// change in the provider shows only in the next call.
        /// </summary>
        public static StateContract FromStatusProvider(StatusProvider statusProvider)
        {
            // Kept in locals because many of the members below read from these two objects.
            var appSettings = statusProvider.AppSettings;
            var sessionDetails = statusProvider.SessionDetailsHandler;
            return new StateContract
            {
                ConnectionStatus = statusProvider.ConnectionStatus.ToString(),
                Suspended = statusProvider.Suspended,
                Profiles = (statusProvider.Profiles ?? []).Select(ProfileContract.FromProfile).ToList(),
                CurrentProfile = statusProvider.SelectedProfile?.ExtractedId,
                ProfileSwitching = appSettings.LastProfileSwitch?.SwitchingStatus.ToString(),
                PendingActions = statusProvider.GetPendingConsumerActions().Select(PendingActionContract.FromAction).ToList(),
                SessionDetails = sessionDetails.SessionDetails,
                Sites = sessionDetails.Sites.Select(SiteContract.FromSite).ToList(),
                EntitlementsCount = sessionDetails.SiteEntitlements.Sum(site => site.Entitlements.Count),
                AppShortcuts = statusProvider.AppShortcutStore.Shortcuts,
                Apps = statusProvider.AppShortcutStore.Apps,
                Settings = new SettingsContract
                {
                    AutoStart = appSettings.AutoStart,
                    AutoSaml = appSettings.AutoSaml,
                    PinCaching = appSettings.PinCaching,
                    NoIntroMessage = appSettings.NoIntroMessage,
                    Language = I18NHelper.CurrentLanguage,
                    ClientType = appSettings.ClientType.ToString()
                },
                ControllerSettings = UiControllerSettingsContract.FromControllerSettings(statusProvider.ClientSettings),
                HelpUrl = statusProvider.HelpUrl,
                Update = appSettings.UpdateClientData,
                HasPendingVersionUpdate = statusProvider.HasPendingVersionUpdate
            };
        }
    }

    public class ProfileContract
    {
        /// <summary>
        /// The id setProfile and removeProfile take.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; init; } = "";

        [JsonPropertyName("name")]
        public string Name { get; init; } = "";

        [JsonPropertyName("controllerUrl")]
        public string? ControllerUrl { get; init; }

        [JsonPropertyName("group")]
        public string? Group { get; init; }

        public static ProfileContract FromProfile(Profile profile)
        {
            // ControllerUrl and Group stay null when the profile has no controller URL or no
            // grouping, through the null-conditional reads.
            return new ProfileContract
            {
                Id = profile.ExtractedId,
                Name = profile.Name,
                ControllerUrl = profile.ControllerUrl?.Url.ToString(),
                Group = profile.Grouping?.Name
            };
        }
    }

    /// <summary>
    /// Copies each field of the site one to one.
    /// </summary>
    public class SiteContract
    {
        [JsonPropertyName("name")]
        public string Name { get; init; } = "";

        [JsonPropertyName("gateway")]
        public string? Gateway { get; init; }

        [JsonPropertyName("description")]
        public string? Description { get; init; }

        /// <summary>
        /// The site's own count, which is kept apart from the state's EntitlementsCount; that total
        /// is summed from the session's site entitlements instead.
        /// </summary>
        [JsonPropertyName("entitlementCount")]
        public int EntitlementCount { get; init; }

        [JsonPropertyName("connected")]
        public bool Connected { get; init; }

        [JsonPropertyName("unreachable")]
        public bool Unreachable { get; init; }

        [JsonPropertyName("trafficMode")]
        public string? TrafficMode { get; init; }

        public static SiteContract FromSite(Site site)
        {
            return new SiteContract
            {
                Name = site.Name, Gateway = site.Gateway, Description = site.Description,
                EntitlementCount = site.EntitlementCount, Connected = site.Connected,
                Unreachable = site.Unreachable, TrafficMode = site.TrafficMode
            };
        }
    }

    /// <summary>
    /// Only FromStatusProvider fills it. Language comes from I18NHelper.CurrentLanguage, and the
    /// other members come from the app settings.
    /// </summary>
    public class SettingsContract
    {
        [JsonPropertyName("autoStart")]
        public bool AutoStart { get; init; }

        [JsonPropertyName("autoSaml")]
        public bool AutoSaml { get; init; }

        [JsonPropertyName("pinCaching")]
        public bool PinCaching { get; init; }

        [JsonPropertyName("noIntroMessage")]
        public bool NoIntroMessage { get; init; }

        /// <summary>
        /// The language of the client's messages, chosen by setLocale.
        /// </summary>
        [JsonPropertyName("language")]
        public string Language { get; init; } = "";

        /// <summary>
        /// The app settings' ClientType enum, written as its name.
        /// </summary>
        [JsonPropertyName("clientType")]
        public string ClientType { get; init; } = "";
    }
}

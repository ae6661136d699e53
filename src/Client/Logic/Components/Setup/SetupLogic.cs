using System.Buffers.Text;
using Shared.Base.Types;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Profiles;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Provider.Contracts;
using Shared.Client.Resources;
using Shared.Cryptography;
using Shared.Debug;
using Shared.Utility.Json;
using Shared.Utility.Url;

namespace Shared.Client.Logic.Components.Setup;

/// <summary>
/// Changes the setup: profiles from profile links, selection and removal, and the choice within a
/// profile group. A profile link is `scheme://host[:port]/` followed by the base64url of a
/// UrlConfigContract; the controller is reached over HTTPS at that host and port. A refused link
/// comes back as the ErrorMessage for the user.
/// </summary>
public class SetupLogic
{
    private readonly Setup _setup;
    private readonly ISettingsManager _settingsManager;
    private readonly Func<ControllerLoginApi> _createControllerLoginApi;
    // The login APIs share one profile-creation controller API, so links are checked one at a time.
    private readonly SemaphoreSlim _controllerLock = new(1, 1);
    private readonly Dictionary<string, bool> _pendingAdminControl = new(StringComparer.OrdinalIgnoreCase);
    private bool _retrieving;

    public SetupLogic(Setup setup, ISettingsManager settingsManager, Func<ControllerLoginApi> createControllerLoginApi)
    {
        _setup = setup;
        _settingsManager = settingsManager;
        _createControllerLoginApi = createControllerLoginApi;
    }

    /// <summary>
    /// Raised when a change needs the business logic to pass through setup again.
    /// </summary>
    public event Action? OnSetupWillBeUpdated;
    public event Action? OnSetupUpdated;

    /// <summary>
    /// The outcome of RetrieveSetupAsync: null, or the error for the user.
    /// </summary>
    public event Action<string?>? OnInitializeSetupResult;

    /// <summary>
    /// True while a configured profile link is being turned into a profile, so a setup is on its
    /// way without the user.
    /// </summary>
    public bool WillMigrate => _retrieving;

    private SessionCollection Sessions => _setup.SessionCollection;

    /// <summary>
    /// Setup is complete once there is a profile to run.
    /// </summary>
    public bool Process(Time currentTime)
    {
        return _setup.Created;
    }

    /// <summary>
    /// Turns the configurator's profile link into the profile (headless service).
    /// </summary>
    public async Task RetrieveSetupAsync()
    {
        var link = _settingsManager.ProfileLink;
        if (string.IsNullOrEmpty(link))
        {
            Log.Info("No profile link configured.");
            OnInitializeSetupResult?.Invoke(null);
            return;
        }

        _retrieving = true;
        try
        {
            var errorMessage = await AddProfileFromUrlAsync(link).ConfigureAwait(false);
            OnInitializeSetupResult?.Invoke(errorMessage?.Message);
        }
        finally
        {
            _retrieving = false;
        }
    }

    /// <summary>
    /// Checks a profile link against its controller without keeping anything; null when valid,
    /// otherwise why not.
    /// </summary>
    public async Task<ErrorMessage?> ValidateUrlAsync(string url)
    {
        try
        {
            await InitializeProfileAsync(url).ConfigureAwait(false);
            return null;
        }
        catch (ErrorMessageException e)
        {
            Log.Warn($"Profile link refused: {e.Message}");
            return e.ErrorMessage;
        }
    }

    /// <summary>
    /// Checks the link and keeps the controller's CA and the profile; null when it was added,
    /// otherwise why not. It is selected like any other profile: by the user, or when no profile
    /// runs.
    /// </summary>
    public async Task<ErrorMessage?> AddProfileFromUrlAsync(string url)
    {
        Profile profile;
        try
        {
            if (_settingsManager.ProfilesControlledByAdminCollectives.Count > 0)
            {
                throw new ErrorMessageException(DisplayMessages.ProfilesControlledByAdmin);
            }

            (profile, var stored, var newCertificate) = await InitializeProfileAsync(url).ConfigureAwait(false);
            if (newCertificate != null)
            {
                _setup.StoreCaCertificate(profile.ControllerUrl.Url.Host, newCertificate);
            }
            _setup.AddProfile(profile, stored);
        }
        catch (ErrorMessageException e)
        {
            Log.Warn($"Profile link refused: {e.Message}");
            return e.ErrorMessage;
        }

        Log.Info($"Added {profile.ToLogString()}.");
        OnSetupWillBeUpdated?.Invoke();
        OnSetupUpdated?.Invoke();
        return null;
    }

    public Task ReloadProfilesForWebAsync()
    {
        Log.Info("Reloading the profiles.");
        _setup.Reload();
        OnSetupWillBeUpdated?.Invoke();
        OnSetupUpdated?.Invoke();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The switch itself happens in the session loop.
    /// </summary>
    public Task SetProfileAsync(string profileId)
    {
        var profile = _setup.FindProfile(profileId);
        if (profile == null)
        {
            Log.Warn($"No profile '{profileId}' to select.");
            return Task.CompletedTask;
        }

        Sessions.QueueSessionSelection(profile);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Refused while the profile's collective controls the profiles.
    /// </summary>
    public Task RemoveProfileAsync(Profile profile)
    {
        if (_settingsManager.ProfilesControlledByAdminCollectives.Contains(profile.CaFingerprint, StringComparer.OrdinalIgnoreCase))
        {
            throw new ErrorMessageException(DisplayMessages.ProfilesControlledByAdmin);
        }

        Log.Info($"Removing {profile.ToLogString()}.");
        _setup.RemoveProfile(profile);
        OnSetupUpdated?.Invoke();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Notes whether the collective now controls the profiles. Returns true when that changed and
    /// waits for the user's approval; applied directly, or unchanged, it returns false.
    /// </summary>
    public bool HandleProfileConfiguration(ProfileSettingsContract profileSettings, ConfiguringCollectiveIdentifier configuringCollectiveIdentifier, bool applyProfilesDirectly)
    {
        var fingerprint = configuringCollectiveIdentifier.CaFingerprint;
        var controlled = _settingsManager.ProfilesControlledByAdminCollectives.Contains(fingerprint, StringComparer.OrdinalIgnoreCase);
        lock (_pendingAdminControl)
        {
            if (controlled == profileSettings.ControlledByAdmin)
            {
                _pendingAdminControl.Remove(fingerprint);
                return false;
            }

            _pendingAdminControl[fingerprint] = profileSettings.ControlledByAdmin;
        }

        if (!applyProfilesDirectly)
        {
            return true;
        }

        ApplyProfileConfigurationsFromDiskAsync();
        return false;
    }

    /// <summary>
    /// Applies the profile configurations that wait for it.
    /// </summary>
    public Task ApplyProfileConfigurationsFromDiskAsync()
    {
        lock (_pendingAdminControl)
        {
            if (_pendingAdminControl.Count == 0)
            {
                return Task.CompletedTask;
            }

            var collectives = _settingsManager.ProfilesControlledByAdminCollectives.ToList();
            foreach (var (fingerprint, controlledByAdmin) in _pendingAdminControl)
            {
                collectives.RemoveAll(c => c.Equals(fingerprint, StringComparison.OrdinalIgnoreCase));
                if (controlledByAdmin)
                {
                    collectives.Add(fingerprint);
                }
            }
            _pendingAdminControl.Clear();
            _settingsManager.ProfilesControlledByAdminCollectives = collectives;
        }

        Log.Info("Applied the profile configurations.");
        OnSetupUpdated?.Invoke();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Worth trying only when the group has a profile of higher weight than the current one.
    /// </summary>
    public bool ShouldTryReconnectOnTokenRenewal()
    {
        var grouping = Sessions.CurrentSessionLogic?.Profile.Grouping;
        return grouping != null &&
               _setup.Profiles.Any(p => p.Grouping?.Name == grouping.Name && p.Grouping.Weight > grouping.Weight);
    }

    public void ResetAllUnavailableAtForCurrentProfileGroup()
    {
        var profile = Sessions.CurrentSessionLogic?.Profile;
        if (profile != null && Sessions.TryGetSessionLogics(profile, out var sessionLogics))
        {
            sessionLogics.ForEach(s => s.UnavailableAt = DateTimeOffset.MinValue);
        }
    }

    /// <summary>
    /// Chooses within the selected profile's group again; a profile outside a group has nothing to
    /// choose from.
    /// </summary>
    public void RefreshSelectedProfile()
    {
        var profile = Sessions.SelectedProfile;
        if (profile?.Grouping != null)
        {
            Sessions.QueueSessionSelection(profile);
        }
    }

    /// <summary>
    /// Returns the profile, what the settings keep of it, and the controller's CA when it was just
    /// fetched. A CA already in storage has to match the link's fingerprint too.
    /// </summary>
    private async Task<(Profile, StoredProfile, string?)> InitializeProfileAsync(string url)
    {
        if (!EvsatixUrlValidator.IsSafeUrl(url))
        {
            throw new ErrorMessageException(DisplayMessages.UnsupportedUrl);
        }

        var link = new Uri(url);
        var config = ParseLinkPayload(link.AbsolutePath.Trim('/'));
        var controllerUrl = new ControllerUrl(new Uri($"https://{link.Authority}/"), config.Spa);

        await _controllerLock.WaitAsync().ConfigureAwait(false);
        try
        {
            return await Task.Run(async () =>
            {
                using var controllerLoginApi = _createControllerLoginApi();
                controllerLoginApi.InitializeController(controllerUrl, config.CaFingerprint, config.IdentityProviderName,
                    config.NextCaFingerprint, out var identityProvider, out var newCertificate, out var newFingerprint);
                var caFingerprint = newFingerprint ?? CheckStoredCa(controllerUrl, config);
                var providerDetails = await controllerLoginApi.GetProviderDetailsAsync(config.IdentityProviderName).ConfigureAwait(false);

                var id = Crypto.ComputeSha256Hash($"{controllerUrl.Url.Authority}/{config.IdentityProviderName}")[..16];
                var name = string.IsNullOrEmpty(config.ProfileName) ? controllerUrl.Url.Host : config.ProfileName;
                var profile = new Profile(name, id, caFingerprint, controllerUrl, identityProvider);
                var stored = new StoredProfile
                {
                    Id = id,
                    Name = name,
                    ControllerUrl = controllerUrl.Url.ToString(),
                    Spa = config.Spa,
                    CaFingerprint = caFingerprint,
                    IdentityProvider = providerDetails
                };
                return (profile, stored, string.IsNullOrEmpty(newCertificate) ? null : newCertificate);
            }).ConfigureAwait(false);
        }
        finally
        {
            _controllerLock.Release();
        }
    }

    private static UrlConfigContract ParseLinkPayload(string payload)
    {
        UrlConfigContract? config;
        try
        {
            config = Serializer.ToObject<UrlConfigContract>(System.Text.Encoding.UTF8.GetString(Base64Url.DecodeFromChars(payload)));
        }
        catch (Exception e) when (e is FormatException or System.Text.Json.JsonException)
        {
            throw new ErrorMessageException(DisplayMessages.InvalidControllerUrl);
        }

        if (string.IsNullOrEmpty(config?.IdentityProviderName))
        {
            throw new ErrorMessageException(DisplayMessages.InvalidControllerUrl);
        }

        return config;
    }

    private string CheckStoredCa(ControllerUrl controllerUrl, UrlConfigContract config)
    {
        var fingerprint = _setup.FetchCaCertificate(controllerUrl.Url.Host)!.GetSha256ThumbprintLower();
        if (!fingerprint.Equals(config.CaFingerprint, StringComparison.OrdinalIgnoreCase) &&
            !fingerprint.Equals(config.NextCaFingerprint, StringComparison.OrdinalIgnoreCase))
        {
            Log.Warn($"CA fingerprint of the link does not match the stored CA of '{controllerUrl.Url.Host}'.");
            throw new ErrorMessageException(DisplayMessages.InvalidCertificateError);
        }

        return fingerprint;
    }
}

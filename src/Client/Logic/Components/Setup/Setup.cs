using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Profiles;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Interfaces;

namespace Shared.Client.Logic.Components.Setup;

/// <summary>
/// The configured profiles: kept in the settings, and live in the session collection from the
/// start on. The controllers' CA certificates they rely on are kept in secure storage.
/// </summary>
public class Setup
{
    private readonly ISettingsManager _settingsManager;
    private readonly ISecureStorage _secureStorage;
    private readonly object _lock = new();

    public Setup(ISettingsManager settingsManager, ISecureStorage secureStorage, SessionCollection sessionCollection)
    {
        _settingsManager = settingsManager;
        _secureStorage = secureStorage;
        SessionCollection = sessionCollection;
        foreach (var stored in settingsManager.Profiles)
        {
            sessionCollection.AddProfile(ToProfile(stored));
        }
        sessionCollection.SelectedProfile = FindProfile(settingsManager.Profile);
    }

    internal SessionCollection SessionCollection { get; }

    public bool Created => Profiles.Any();

    public IEnumerable<Profile> Profiles => SessionCollection.Profiles;

    public Profile? FindProfile(string? profileId) => Profiles.FirstOrDefault(p => p.ExtractedId == profileId);

    /// <summary>
    /// A profile with the same id stays as it is, with its session, its group and weight and the
    /// remembered sign-in.
    /// </summary>
    public void AddProfile(Profile profile, StoredProfile stored)
    {
        lock (_lock)
        {
            if (FindProfile(profile.ExtractedId) != null)
            {
                return;
            }
            _settingsManager.Profiles = _settingsManager.Profiles.Where(p => p.Id != stored.Id).Append(stored).ToList();
            SessionCollection.AddProfile(profile);
        }
    }

    /// <summary>
    /// Its credentials go with it; the CA stays for other profiles of the same controller.
    /// </summary>
    public void RemoveProfile(Profile profile)
    {
        lock (_lock)
        {
            _settingsManager.Profiles = _settingsManager.Profiles.Where(p => p.Id != profile.ExtractedId).ToList();
            SessionCollection.RemoveProfile(profile);
        }
        _secureStorage.RemoveCredentials(profile.ExtractedId);
    }

    /// <summary>
    /// Brings the live profiles in line with the stored ones as they are now, when the storage was
    /// replaced or written from outside. Unchanged profiles keep their sessions.
    /// </summary>
    public void Reload()
    {
        lock (_lock)
        {
            _settingsManager.Reload();
            var stored = _settingsManager.Profiles;
            foreach (var profile in Profiles.Where(p => stored.All(s => s.Id != p.ExtractedId)))
            {
                SessionCollection.RemoveProfile(profile);
            }
            foreach (var added in stored.Where(s => FindProfile(s.Id) == null))
            {
                SessionCollection.AddProfile(ToProfile(added));
            }
        }
    }

    public string? FetchCaCertificate(string host) => _secureStorage.FetchCaCertificate(host, _settingsManager.ProtectionProfileMode);

    public void StoreCaCertificate(string host, string certificate) => _secureStorage.StoreCaCertificate(host, certificate);

    /// <summary>
    /// Keeps the remember-me choice of the profile that signs in with this provider.
    /// </summary>
    public void UpdateIdentityProvider(IdentityProvider provider)
    {
        if (Profiles.FirstOrDefault(p => p.IdentityProvider == provider) is { } profile)
        {
            ChangeStored(profile.ExtractedId, s => s.RememberMe = (provider as IRememberMe)?.RememberMe ?? false);
        }
    }

    /// <summary>
    /// For the selected profile, whose credentials were just removed.
    /// </summary>
    public void ClearRememberMe()
    {
        var profile = FindProfile(_settingsManager.Profile);
        if (profile == null)
        {
            return;
        }

        if (profile.IdentityProvider is CredentialProvider credentialProvider)
        {
            credentialProvider.RememberMe = false;
        }
        ChangeStored(profile.ExtractedId, s => s.RememberMe = false);
    }

    public void MigrateProfilesCaFingerprints(string currentFingerprint, string nextFingerprint)
    {
        foreach (var profile in Profiles.Where(p => p.CaFingerprint.Equals(currentFingerprint, StringComparison.OrdinalIgnoreCase)))
        {
            profile.CaFingerprint = nextFingerprint;
            ChangeStored(profile.ExtractedId, s => s.CaFingerprint = nextFingerprint);
        }
    }

    private void ChangeStored(string profileId, Action<StoredProfile> change)
    {
        lock (_lock)
        {
            var profiles = _settingsManager.Profiles.ToList();
            foreach (var stored in profiles.Where(p => p.Id == profileId))
            {
                change(stored);
            }
            _settingsManager.Profiles = profiles;
        }
    }

    private static Profile ToProfile(StoredProfile stored)
    {
        var provider = IdentityProvider.CreateDefaultProviderFromContract(stored.IdentityProvider);
        if (provider is CredentialProvider credentialProvider)
        {
            credentialProvider.RememberMe = stored.RememberMe;
        }

        return new Profile(stored.Name, stored.Id, stored.CaFingerprint,
            new ControllerUrl(new Uri(stored.ControllerUrl), stored.Spa), provider,
            stored.Group == null ? null : new ProfileGrouping(stored.Group, stored.Weight));
    }
}

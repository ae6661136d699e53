using System.Text.Json;
using Shared.Client.App.Configuration;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Profiles;
using Shared.Utility.Json;

namespace Client.Platform;

/// <summary>
/// The settings, kept in settings.json under the data folder. Every change is written at once.
/// ProtectionProfileMode, UserApprovalMode, UseSafariForAuthentication, CertificatesPath (default
/// DIR/certificates) and the timeouts are set by an administrator in that file; the client only
/// reads them.
/// </summary>
public class SettingsManager : ISettingsManager
{
    private readonly string _path;
    private readonly object _lock = new();
    private readonly string _defaultCertificatesPath;
    private Stored _stored;

    public SettingsManager(string dataDirectory, bool isService, bool isWeb)
    {
        _path = Path.Combine(dataDirectory, "settings.json");
        ScriptsPath = Path.Combine(dataDirectory, "scripts");
        _defaultCertificatesPath = Path.Combine(dataDirectory, "certificates");
        IsService = isService;
        IsWeb = isWeb;
        _stored = JsonFile.Read<Stored>(_path);
    }

    public string ScriptsPath { get; }
    public string CertificatesPath => _stored.CertificatesPath ?? _defaultCertificatesPath;
    public bool IsService { get; }
    public bool IsWeb { get; }
    public bool ProtectionProfileMode => _stored.ProtectionProfileMode;
    public bool UserApprovalMode => _stored.UserApprovalMode;
    public bool UseSafariForAuthentication => _stored.UseSafariForAuthentication;
    public TimeoutSettings TimeoutSettings => _stored.TimeoutSettings;

    public string Profile
    {
        get => _stored.Profile;
        set => Change(s => s.Profile = value);
    }

    /// <summary>
    /// Set by the configurator manager from the configuration in force; it is not kept here.
    /// </summary>
    public string? ProfileLink { get; set; }

    public bool HasPendingVersionUpdate
    {
        get => _stored.HasPendingVersionUpdate;
        set => Change(s => s.HasPendingVersionUpdate = value);
    }

    public bool AutoStart
    {
        get => _stored.AutoStart;
        set => Change(s => s.AutoStart = value);
    }

    public bool AutoSaml
    {
        get => _stored.AutoSaml;
        set => Change(s => s.AutoSaml = value);
    }

    public bool PinCaching
    {
        get => _stored.PinCaching;
        set => Change(s => s.PinCaching = value);
    }

    public bool NoIntroMessage
    {
        get => _stored.NoIntroMessage;
        set => Change(s => s.NoIntroMessage = value);
    }

    public IReadOnlyList<string> ProfilesControlledByAdminCollectives
    {
        get => _stored.ProfilesControlledByAdminCollectives;
        set => Change(s => s.ProfilesControlledByAdminCollectives = value.ToList());
    }

    public IReadOnlyList<StoredProfile> Profiles
    {
        get => _stored.Profiles;
        set => Change(s => s.Profiles = value.ToList());
    }

    public UiControllerSettingsContract UiControllerSettings
    {
        set => Change(s => s.UiControllerSettings = value);
    }

    /// <summary>
    /// Raised after each change, so a web client can hand what it stores to its UI.
    /// </summary>
    public event Action? OnChanged;

    /// <summary>
    /// Takes settings.json as it is now, with what was written into it from outside.
    /// </summary>
    public void Reload()
    {
        lock (_lock)
        {
            _stored = JsonFile.Read<Stored>(_path);
        }
    }

    /// <summary>
    /// One confirmed message is kept per collective; a new message replaces the old one.
    /// </summary>
    public void AddOrUpdateConfirmedMessageOfTheDay(string collective, string message)
    {
        Change(s => s.ConfirmedMessagesOfTheDay[collective] = message);
    }

    public bool IsConfirmedMessageOfTheDay(string collective, string message)
    {
        lock (_lock)
        {
            return _stored.ConfirmedMessagesOfTheDay.TryGetValue(collective, out var confirmed) && confirmed == message;
        }
    }

    /// <summary>
    /// Back to the defaults. The administrator's entries stay, so a wipe cannot lift them.
    /// </summary>
    public void Wipe()
    {
        SaveFromBlob(null);
        OnChanged?.Invoke();
    }

    /// <summary>
    /// The settings as a web UI keeps them in its blob.
    /// </summary>
    public JsonElement ToBlob()
    {
        lock (_lock)
        {
            return JsonSerializer.SerializeToElement(_stored, Serializer.DefaultJson);
        }
    }

    /// <summary>
    /// The settings of a web UI's blob, the defaults without one. The administrator's entries
    /// stay, so neither can lift them.
    /// </summary>
    public void SaveFromBlob(JsonElement? blob)
    {
        var stored = blob?.Deserialize<Stored>(Serializer.DefaultJson) ?? new Stored();
        lock (_lock)
        {
            stored.ProtectionProfileMode = _stored.ProtectionProfileMode;
            stored.UserApprovalMode = _stored.UserApprovalMode;
            stored.UseSafariForAuthentication = _stored.UseSafariForAuthentication;
            stored.CertificatesPath = _stored.CertificatesPath;
            stored.TimeoutSettings = _stored.TimeoutSettings;
            _stored = stored;
            JsonFile.Write(_path, _stored);
        }
    }

    private void Change(Action<Stored> change)
    {
        lock (_lock)
        {
            change(_stored);
            JsonFile.Write(_path, _stored);
        }
        OnChanged?.Invoke();
    }

    private class Stored
    {
        public string Profile = "";
        public bool ProtectionProfileMode;
        public bool UserApprovalMode;
        public bool UseSafariForAuthentication;
        public string? CertificatesPath;
        public bool HasPendingVersionUpdate;
        public bool AutoStart;
        public bool AutoSaml;
        public bool PinCaching;
        public bool NoIntroMessage;
        public List<string> ProfilesControlledByAdminCollectives = new();
        public Dictionary<string, string> ConfirmedMessagesOfTheDay = new();
        public List<StoredProfile> Profiles = new();
        public UiControllerSettingsContract? UiControllerSettings;
        public TimeoutSettings TimeoutSettings = new();
    }
}

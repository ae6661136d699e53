/*
 * Keeps the headless configuration in configuration.json and its two passwords in secure storage
 * under separate keys. The constructor loads the file once into a snapshot. GetCredentials,
 * GetCertificateCredentials and LocalComputerCertificateName read that snapshot, so a
 * StoreConfiguration only takes effect for them after ReloadConfiguration runs.
 * ReloadConfiguration also copies the profile link into the settings manager and sets the log
 * level when one is stored. File reads and stores go through one lock.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Shared.Debug;
using Shared.Service.Configurator;
using Shared.Service.Configurator.Contracts;
using System.Text;

namespace Client.Platform;

/// <summary>
/// The headless configuration, kept in configuration.json under the data folder. The password and
/// the certificate password go to secure storage. ReloadConfiguration sets the log level and hands
/// the profile link to the settings, where setup reads it.
/// </summary>
public class ConfiguratorManager : IConfiguratorManager
{
    private const string CredentialsKey = "configurator";
    private const string CertificateKey = "configurator-certificate";
    private readonly string _path;
    private readonly SettingsManager _settingsManager;
    private readonly ISecureStorage _secureStorage;
    private readonly object _lock = new();
    /// <summary>
    /// The configuration last loaded by ReloadConfiguration; the credential lookups read this
    /// snapshot, not the file.
    /// </summary>
    private StoredConfigurationContract _inForce = new();

    public ConfiguratorManager(string dataDirectory, SettingsManager settingsManager, ISecureStorage secureStorage)
    {
        _path = Path.Combine(dataDirectory, "configuration.json");
        _settingsManager = settingsManager;
        _secureStorage = secureStorage;
        ReloadConfiguration();
    }

    public StoredConfigurationContract Configuration
    {
        get
        {
            lock (_lock)
            {
                // Read again on every access; a missing file gives an empty configuration.
                return JsonFile.Read<StoredConfigurationContract>(_path);
            }
        }
    }

    public Credentials? GetCredentials()
    {
        var username = _inForce.Username;
        var stored = _secureStorage.FetchCredentials(CredentialsKey);
        // Needs both the username in force and a stored password; either one missing gives null.
        return username == null || stored == null ? null : new Credentials(username, stored.SecurePassword);
    }

    public Credentials? GetCertificateCredentials()
    {
        var path = _inForce.AuthenticationCertificatePath;
        var stored = _secureStorage.FetchCredentials(CertificateKey);
        // A certificate path or a local computer certificate name is enough. With only the name,
        // the path is an empty string; without a stored password, the password is empty.
        return path == null && LocalComputerCertificateName == null
            ? null
            : new Credentials(path ?? "", stored?.SecurePassword ?? new SecureBytes([]));
    }

    public string? LocalComputerCertificateName => _inForce.LocalComputerCertificateName;

    public void ReloadConfiguration()
    {
        var configuration = Configuration;
        _inForce = configuration;
        _settingsManager.ProfileLink = configuration.ProfileLink;
        // A null level leaves Log.Level as it was.
        if (configuration.LogLevel != null)
        {
            Log.Level = configuration.LogLevel.ToLogLevel();
        }
    }

    public void StoreConfiguration(ConfiguratorParams parameters)
    {
        lock (_lock)
        {
            var configuration = JsonFile.Read<StoredConfigurationContract>(_path);
            // A null parameter keeps the stored value, so a call may change a single field;
            // setting only Username leaves the link, paths and log level as they were.
            configuration.ProfileLink = parameters.ControllerUrl ?? configuration.ProfileLink;
            configuration.Username = parameters.Username ?? configuration.Username;
            configuration.AuthenticationCertificatePath =
                parameters.AuthenticationCertificatePath ?? configuration.AuthenticationCertificatePath;
            configuration.LocalComputerCertificateName =
                parameters.LocalComputerCertificateName ?? configuration.LocalComputerCertificateName;
            configuration.LogLevel = parameters.LogLevel?.ToString() ?? configuration.LogLevel;
            JsonFile.Write(_path, configuration);
            // The secrets take the merged names. A null password leaves the stored secret
            // untouched.
            StoreSecret(CredentialsKey, configuration.Username, parameters.Password);
            StoreSecret(CertificateKey, configuration.AuthenticationCertificatePath, parameters.AuthenticationCertificatePassword);
        }
    }

    public bool RemoveConfiguration()
    {
        lock (_lock)
        {
            // Checked before anything is deleted, so the result tells whether a configuration
            // existed at all.
            var stored = File.Exists(_path) || _secureStorage.HasCredentials(CredentialsKey)
                || _secureStorage.HasCredentials(CertificateKey);
            File.Delete(_path);
            _secureStorage.RemoveCredentials(CredentialsKey);
            _secureStorage.RemoveCredentials(CertificateKey);
            return stored;
        }
    }

    private void StoreSecret(string key, string? name, string? secret)
    {
        if (secret != null)
        {
            _secureStorage.StoreCredentials(new Credentials(name ?? "", new SecureBytes(Encoding.UTF8.GetBytes(secret))), key);
        }
    }
}

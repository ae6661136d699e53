using Shared.Client.Tokens;
using Shared.Service.Configurator;
using Shared.Service.Configurator.Contracts;

namespace Shared.Client.App.Interfaces;

/// <summary>
/// The configuration a configurator gave the service. It is stored at once, and it is in force
/// from the next ReloadConfiguration on. Passwords are kept in secure storage and never read back
/// through Configuration.
/// </summary>
public interface IConfiguratorManager
{
    /// <summary>
    /// The username in force with its stored password; null while either is missing.
    /// </summary>
    Credentials? GetCredentials();
    /// <summary>
    /// The certificate path in force (as Username, empty without one) with its stored password,
    /// empty while none is stored; null without a path and a certificate name.
    /// </summary>
    Credentials? GetCertificateCredentials();
    /// <summary>
    /// The common name in force of the certificate to take from this machine's certificates.
    /// </summary>
    string? LocalComputerCertificateName { get; }
    void ReloadConfiguration();
    StoredConfigurationContract Configuration { get; }
    /// <summary>
    /// Stores the parameters that are not null; the others keep their stored values.
    /// </summary>
    void StoreConfiguration(ConfiguratorParams parameters);
    /// <summary>
    /// False when nothing was stored.
    /// </summary>
    bool RemoveConfiguration();
}

/*
 * Secure storage for the client's secrets, with each kind keyed on its own: onboarding cookies by
 * key, CA certificates and their next ones by host, client certificates by storage name,
 * credentials by profile and OIDC refresh tokens by provider name. SaveFromBlob and Wipe act on
 * the whole store. OnReload and OnBlobChanged let the objects that hold the store react to its
 * changes.
 */
using Shared.Client.Tokens;

namespace Shared.Client.App.Interfaces;

public interface ISecureStorage
{
    event Action OnReload;
    /// <summary>
    /// A web client's storage raises it with the blob for its UI, each time what it stores changes.
    /// </summary>
    event Action<string> OnBlobChanged;
    string? FetchOnBoardingCookie(string key);
    void StoreOnBoardingCookie(string key, string? cookie);
    string? FetchCaCertificate(string host, bool throwIfNotStoredInSystem);
    void StoreCaCertificate(string host, string certificate);
    string? FetchNextCaCertificate(string host);
    void StoreNextCaCertificate(string host, string certificate);
    void MigrateNextCaCertificate(string host, string oldOnBoardingPrefix, string newOnBoardingPrefix);
    string? FetchClientCertificate(string storageName);
    void StoreClientCertificate(string storageName, string certificate);
    void RemoveClientCertificate(string storageName);
    Credentials? FetchCredentials(string profile);
    bool HasCredentials(string profile);
    void StoreCredentials(Credentials credentials, string profile);
    void RemoveCredentials(string profile);
    string? FetchOidcRefreshToken(string providerName);
    void StoreOidcRefreshToken(string providerName, string refreshTokenJson);
    void RemoveOidcRefreshToken(string providerName);
    void SaveFromBlob(string blob);
    void Wipe();
}

using System.Text;
using System.Text.Json;
using Shared.Client.App.Interfaces;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Shared.Utility.Json;

namespace Client.Platform;

/// <summary>
/// Certificates, credentials, refresh tokens and on-boarding cookies, kept in secure-storage.json
/// under the data folder, which only its owner can read. The blob the web UI keeps holds that
/// file's content and a web client's settings.
/// </summary>
public class SecureStorage : ISecureStorage
{
    private readonly string _path;
    private readonly object _lock = new();
    private readonly SettingsManager? _webSettings;
    private Stored _stored;

    /// <summary>
    /// With the settings of a web client, each change of either is handed on as the blob.
    /// </summary>
    public SecureStorage(string dataDirectory, SettingsManager? webSettings = null)
    {
        _path = Path.Combine(dataDirectory, "secure-storage.json");
        _stored = JsonFile.Read<Stored>(_path);
        _webSettings = webSettings;
        if (_webSettings != null)
        {
            _webSettings.OnChanged += SendBlob;
        }
    }

    /// <summary>
    /// Raised after the whole content was replaced from a blob.
    /// </summary>
    public event Action? OnReload;

    public event Action<string>? OnBlobChanged;

    public string? FetchOnBoardingCookie(string key) => Fetch(s => s.OnBoardingCookies, key);

    /// <summary>
    /// A null cookie removes the stored one.
    /// </summary>
    public void StoreOnBoardingCookie(string key, string? cookie)
    {
        Change(s =>
        {
            if (cookie == null)
            {
                s.OnBoardingCookies.Remove(key);
            }
            else
            {
                s.OnBoardingCookies[key] = cookie;
            }
        });
    }

    /// <summary>
    /// The CA of a controller, stored when a profile link for it was accepted, or placed here by
    /// whoever configures the machine. The caller decides what a missing CA means.
    /// </summary>
    public string? FetchCaCertificate(string host, bool throwIfNotStoredInSystem) => Fetch(s => s.CaCertificates, host);

    public void StoreCaCertificate(string host, string certificate)
    {
        Change(s => s.CaCertificates[host] = certificate);
    }

    public string? FetchNextCaCertificate(string host) => Fetch(s => s.NextCaCertificates, host);

    public void StoreNextCaCertificate(string host, string certificate)
    {
        Change(s => s.NextCaCertificates[host] = certificate);
    }

    /// <summary>
    /// The next CA becomes the host's CA, and the on-boarding cookies move from the old CA's key
    /// prefix to the new one.
    /// </summary>
    public void MigrateNextCaCertificate(string host, string oldOnBoardingPrefix, string newOnBoardingPrefix)
    {
        Change(s =>
        {
            if (s.NextCaCertificates.Remove(host, out var next))
            {
                s.CaCertificates[host] = next;
            }
            foreach (var key in s.OnBoardingCookies.Keys.Where(k => k.StartsWith(oldOnBoardingPrefix)).ToList())
            {
                s.OnBoardingCookies.Remove(key, out var cookie);
                s.OnBoardingCookies[newOnBoardingPrefix + key[oldOnBoardingPrefix.Length..]] = cookie!;
            }
        });
    }

    public string? FetchClientCertificate(string storageName) => Fetch(s => s.ClientCertificates, storageName);

    public void StoreClientCertificate(string storageName, string certificate)
    {
        Change(s => s.ClientCertificates[storageName] = certificate);
    }

    public void RemoveClientCertificate(string storageName)
    {
        Change(s => s.ClientCertificates.Remove(storageName));
    }

    public Credentials? FetchCredentials(string profile)
    {
        lock (_lock)
        {
            return _stored.Credentials.TryGetValue(profile, out var stored)
                ? new Credentials(stored.Username, new SecureBytes(Encoding.UTF8.GetBytes(stored.Password)))
                : null;
        }
    }

    public bool HasCredentials(string profile)
    {
        lock (_lock)
        {
            return _stored.Credentials.ContainsKey(profile);
        }
    }

    public void StoreCredentials(Credentials credentials, string profile)
    {
        var stored = new StoredCredentials { Username = credentials.Username, Password = credentials.Password };
        Change(s => s.Credentials[profile] = stored);
    }

    public void RemoveCredentials(string profile)
    {
        Change(s => s.Credentials.Remove(profile));
    }

    public string? FetchOidcRefreshToken(string providerName) => Fetch(s => s.OidcRefreshTokens, providerName);

    public void StoreOidcRefreshToken(string providerName, string refreshTokenJson)
    {
        Change(s => s.OidcRefreshTokens[providerName] = refreshTokenJson);
    }

    public void RemoveOidcRefreshToken(string providerName)
    {
        Change(s => s.OidcRefreshTokens.Remove(providerName));
    }

    /// <summary>
    /// Replaces everything with the blob's content.
    /// </summary>
    public void SaveFromBlob(string blob)
    {
        var fromBlob = Serializer.ToObject<Blob>(blob) ?? new Blob();
        lock (_lock)
        {
            _stored = fromBlob.SecureStorage;
            JsonFile.Write(_path, _stored);
        }
        _webSettings?.SaveFromBlob(fromBlob.Settings);
        OnReload?.Invoke();
    }

    /// <summary>
    /// Removes everything else the client stored; the CA certificates stay, since profiles and an
    /// administrator's settings rely on them.
    /// </summary>
    public void Wipe()
    {
        lock (_lock)
        {
            _stored = new Stored { CaCertificates = _stored.CaCertificates };
            JsonFile.Write(_path, _stored);
        }
        SendBlob();
    }

    private string? Fetch(Func<Stored, Dictionary<string, string>> entries, string key)
    {
        lock (_lock)
        {
            return entries(_stored).GetValueOrDefault(key);
        }
    }

    private void Change(Action<Stored> change)
    {
        lock (_lock)
        {
            change(_stored);
            JsonFile.Write(_path, _stored);
        }
        SendBlob();
    }

    private void SendBlob()
    {
        if (_webSettings == null)
        {
            return;
        }

        var blob = new Blob { Settings = _webSettings.ToBlob() };
        string json;
        lock (_lock)
        {
            blob.SecureStorage = _stored;
            json = Serializer.ToJson(blob);
        }
        OnBlobChanged?.Invoke(json);
    }

    private class Blob
    {
        public Stored SecureStorage = new();
        public JsonElement? Settings;
    }

    private class StoredCredentials
    {
        public string Username = "";
        public string Password = "";
    }

    private class Stored
    {
        public Dictionary<string, string> CaCertificates = new();
        public Dictionary<string, string> NextCaCertificates = new();
        public Dictionary<string, string> ClientCertificates = new();
        public Dictionary<string, StoredCredentials> Credentials = new();
        public Dictionary<string, string> OidcRefreshTokens = new();
        public Dictionary<string, string> OnBoardingCookies = new();
    }
}

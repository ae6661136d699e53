using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Debug;

namespace Shared.Client.App.Interfaces;

/// <summary>
/// A user certificate from a PKCS#12 file. The certificate itself can be read without the PIN (the
/// file's password), its key only with it. A PIN that worked is cached until RemoveCertificatePin.
/// The parameterless one stands for no certificate chosen yet.
/// </summary>
public class SecureCertificate
{
    private readonly byte[]? _pkcs12;
    private SecureString? _pin;

    public SecureCertificate()
    {
        Id = "";
    }

    private SecureCertificate(byte[] pkcs12, X509Certificate2 certificate, bool needsPin)
    {
        _pkcs12 = pkcs12;
        Id = certificate.Thumbprint;
        UserName = certificate.GetNameInfo(X509NameType.SimpleName, false);
        NeedsPin = needsPin;
    }

    /// <summary>
    /// The certificate's SHA-1 thumbprint, as the UI selects it.
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// The certificate's common name.
    /// </summary>
    public string? UserName { get; }

    public bool NeedsPin { get; }

    public bool HasPin => _pin != null;

    /// <summary>
    /// The certificates of a PKCS#12 file, or of the .p12 and .pfx files in a folder. Files that
    /// hold no readable certificate are left out.
    /// </summary>
    public static List<SecureCertificate> Load(string path)
    {
        var files = Directory.Exists(path)
            ? Directory.GetFiles(path).Where(f => f.EndsWith(".p12", StringComparison.OrdinalIgnoreCase) ||
                                                  f.EndsWith(".pfx", StringComparison.OrdinalIgnoreCase))
            : File.Exists(path) ? [path] : [];
        var certificates = new List<SecureCertificate>();
        foreach (var file in files.Order())
        {
            try
            {
                certificates.Add(Read(File.ReadAllBytes(file)));
            }
            catch (Exception e) when (e is CryptographicException or IOException)
            {
                Log.Warn($"No certificate read from '{file}': {e.Message}");
            }
        }
        return certificates;
    }

    private static SecureCertificate Read(byte[] pkcs12)
    {
        try
        {
            return new SecureCertificate(pkcs12, Open(pkcs12, null), false);
        }
        catch (CryptographicException)
        {
            // Protected by a PIN: the certificate bags that are not encrypted still show it.
            var info = Pkcs12Info.Decode(pkcs12, out _);
            var certificate = info.AuthenticatedSafe
                .Where(safe => safe.ConfidentialityMode == Pkcs12ConfidentialityMode.None)
                .SelectMany(safe => safe.GetBags()).OfType<Pkcs12CertBag>()
                .Select(bag => bag.GetCertificate())
                .FirstOrDefault() ?? throw new CryptographicException("The certificate is encrypted too.");
            return new SecureCertificate(pkcs12, certificate, true);
        }
    }

    private static X509Certificate2 Open(byte[] pkcs12, SecureString? pin)
    {
        var password = pin == null ? null : new NetworkCredential("", pin).Password;
        return X509CertificateLoader.LoadPkcs12(pkcs12, password, X509KeyStorageFlags.EphemeralKeySet);
    }

    /// <summary>
    /// Checks the PIN against the key and caches it.
    /// </summary>
    public void Unlock(SecureString? pin)
    {
        using var certificate = OpenKey(pin, false);
        _pin = pin?.Copy();
    }

    /// <summary>
    /// Signs the data with the certificate's key, unlocked by the given PIN or the cached one. A
    /// wrong cached PIN is dropped and reported as CryptographicCachedPinException.
    /// </summary>
    public SignedData Sign(byte[] data, SecureString? pin = null)
    {
        using var certificate = OpenKey(pin ?? _pin, pin == null && _pin != null);
        using var key = certificate.GetRSAPrivateKey() ?? throw new CryptographicException(DisplayMessages.CertificateNotSupported);
        return new SignedData
        {
            Data = Convert.ToBase64String(data),
            Signature = Convert.ToBase64String(key.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)),
            Certificate = Convert.ToBase64String(certificate.RawData)
        };
    }

    private X509Certificate2 OpenKey(SecureString? pin, bool cached)
    {
        if (_pkcs12 == null)
        {
            throw new CryptographicException(DisplayMessages.CertificateNotFound);
        }

        try
        {
            return Open(_pkcs12, NeedsPin ? pin : null);
        }
        catch (CryptographicException)
        {
            if (cached)
            {
                RemoveCertificatePin();
                throw new CryptographicCachedPinException(DisplayMessages.InvalidCertificatePinError);
            }
            throw new CryptographicException(DisplayMessages.InvalidCertificatePinError);
        }
    }

    public void RemoveCertificatePin()
    {
        _pin?.Dispose();
        _pin = null;
    }
}

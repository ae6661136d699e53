// Part of the controller stand-in (see Program.cs): its certificate authority.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ControllerStandIn;

/// <summary>
/// The CA, the localhost server certificate it signed and the token signing key, made at first
/// start and kept as PEM files in the data folder. A next CA exists once it has been asked for.
/// </summary>
public class Pki
{
    private readonly string _dataDirectory;

    public Pki(string dataDirectory, bool withNextCa)
    {
        _dataDirectory = dataDirectory;
        Ca = LoadOrCreate("ca", () => CreateCa("CN=Controller stand-in CA"));
        NextCa = withNextCa || File.Exists(Path.Combine(dataDirectory, "next-ca.pem"))
            ? LoadOrCreate("next-ca", () => CreateCa("CN=Controller stand-in next CA"))
            : null;
        ServerCertificate = LoadOrCreate("server", CreateServerCertificate);
        TokenKey = RSA.Create();
        var tokenKeyPath = Path.Combine(dataDirectory, "token.key");
        if (!File.Exists(tokenKeyPath))
        {
            using var key = RSA.Create(2048);
            File.WriteAllText(tokenKeyPath, key.ExportPkcs8PrivateKeyPem());
        }
        TokenKey.ImportFromPem(File.ReadAllText(tokenKeyPath));
    }

    public X509Certificate2 Ca { get; }
    public X509Certificate2? NextCa { get; }
    public X509Certificate2 ServerCertificate { get; }
    public RSA TokenKey { get; }

    /// <summary>
    /// Lower-case hex SHA-256 of the CA's DER bytes, as profile links carry it.
    /// </summary>
    public string CaFingerprint => Convert.ToHexStringLower(SHA256.HashData(Ca.RawData));

    /// <summary>
    /// A client certificate for the given public key (PEM), issued by the CA to the user's
    /// distinguished name.
    /// </summary>
    public string SignClientCertificate(string publicKeyPem, string distinguishedName)
    {
        using var key = RSA.Create();
        key.ImportFromPem(publicKeyPem);
        var request = new CertificateRequest(new X500DistinguishedName(distinguishedName), new PublicKey(key),
            HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.2")], false));
        using var certificate = request.Create(Ca, DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(30),
            RandomNumberGenerator.GetBytes(16));
        return certificate.ExportCertificatePem();
    }

    private X509Certificate2 LoadOrCreate(string name, Func<(string certificate, string key)> create)
    {
        var certificatePath = Path.Combine(_dataDirectory, name + ".pem");
        var keyPath = Path.Combine(_dataDirectory, name + ".key");
        if (!File.Exists(certificatePath))
        {
            var (certificate, key) = create();
            File.WriteAllText(keyPath, key);
            File.WriteAllText(certificatePath, certificate);
        }
        return X509Certificate2.CreateFromPemFile(certificatePath, keyPath);
    }

    private static (string, string) CreateCa(string subject)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        using var ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
        return (ca.ExportCertificatePem(), key.ExportPkcs8PrivateKeyPem());
    }

    private (string, string) CreateServerCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(System.Net.IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        using var certificate = request.Create(Ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5),
            RandomNumberGenerator.GetBytes(16));
        return (certificate.ExportCertificatePem(), key.ExportPkcs8PrivateKeyPem());
    }
}

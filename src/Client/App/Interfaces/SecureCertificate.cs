namespace Shared.Client.App.Interfaces;

public class SecureCertificate
{
    public string Id { get; }

    public void RemoveCertificatePin()
    {
        throw new NotImplementedException();
    }
}

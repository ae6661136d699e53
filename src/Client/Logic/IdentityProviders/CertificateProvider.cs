using System.Security;
using System.Text;
using Shared.Client.App;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.IdentityProviders.Handler;

namespace Shared.Client.Logic.IdentityProviders;

/// <summary>
/// Signs in with a user certificate: the authentication request carries the device id and the
/// time, signed with the certificate's key.
/// </summary>
public class CertificateProvider : IdentityProvider
{
    public SecureCertificate SecureCertificate { get; set; } = new();

    /// <summary>
    /// The PIN given for a renewal; it unlocks the key instead of the cached one.
    /// </summary>
    public SecureString? RenewalPin { get; set; }

    protected override string? UserName => SecureCertificate.UserName;

    public SignedData Sign(string purpose)
    {
        return SecureCertificate.Sign(Encoding.UTF8.GetBytes($"{purpose}|{DateTimeOffset.UtcNow:O}"), RenewalPin);
    }

    public override LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo)
    {
        var contract = base.CreateAuthenticationContract(deviceInfo);
        contract.SignedData = Sign(deviceInfo.DeviceId ?? "");
        return contract;
    }

    public override ProviderHandler CreateHandler(ProviderHandlerFactory factory, AppSettings appSettings, bool isRemedy)
    {
        return factory.CreateCertificateHandler(this, appSettings.PinCaching);
    }
}

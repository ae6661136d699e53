/*
 * Parameterless callback for the OnVpnCertificateUpdated event of ICertificateProvider.
 */
namespace Shared.Client.Logic.Provider.Interfaces
{
    public delegate void VpnCertificateInfoUpdated();
}

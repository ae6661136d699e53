/*
 * Error kinds with None first, so a default value means no error.
 */
namespace Shared.Vpn;

public enum VpnErrorCode
{
    None,
    IntegrityCheckFailed,
    BadClientCertificate,
    BadServerCertificate,
    BadCACertificate,
    ServerNameError,
    CrlMissing,
    CrlCertRevoked
}

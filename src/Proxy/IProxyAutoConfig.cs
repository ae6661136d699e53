/*
 * Reads and writes the OS proxy settings; NullProxyAutoConfig returns an empty one.
 */
namespace Shared.Proxy
{
    public interface IProxyAutoConfig
    {
        OsProxyConfig GetOsProxyConfig();
        void SetOsProxyConfig(OsProxyConfig config);
    }
}

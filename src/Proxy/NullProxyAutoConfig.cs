namespace Shared.Proxy
{
    /// <summary>
    /// For a machine whose proxy settings can't be changed: it reports no proxy and keeps nothing.
    /// </summary>
    public class NullProxyAutoConfig : IProxyAutoConfig
    {
        public OsProxyConfig GetOsProxyConfig()
        {
            return new OsProxyConfig();
        }

        public void SetOsProxyConfig(OsProxyConfig config)
        {
            // Deliberately nothing: there is no OS setting to write.
        }
    }
}

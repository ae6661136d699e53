namespace Shared.Proxy
{
    public class NullProxyAutoConfig : IProxyAutoConfig
    {
        public OsProxyConfig GetOsProxyConfig()
        {
            throw new NotImplementedException();
        }

        public void SetOsProxyConfig(OsProxyConfig config)
        {
            throw new NotImplementedException();
        }
    }
}

namespace Shared.Proxy
{
    public class OsProxyConfig
    {
        public string AutoConfigUrl { get; set; }
        public bool IsAutoConfigUrlEnabled { get; set; }
        public ProxyServer HttpProxy { get; set; }
        public int TotalProxies { get; }
        public string? ProxyOverride { get; set; }

        public string GetProxyAutoConfigScript()
        {
            throw new NotImplementedException();
        }

        public class ProxyServer
        {
            public bool IsEnabled { get; set; }
            public string Server { get; set; }
            public int Port { get; set; }
        }
    }
}

namespace Shared.Proxy
{
    public class OsProxyConfig
    {
        public string AutoConfigUrl { get; set; } = "";
        public bool IsAutoConfigUrlEnabled { get; set; }
        public ProxyServer HttpProxy { get; set; } = new();
        public int TotalProxies => HttpProxy.IsEnabled ? 1 : 0;
        public string? ProxyOverride { get; set; }

        public string GetProxyAutoConfigScript()
        {
            throw new NotImplementedException();
        }

        public class ProxyServer
        {
            public bool IsEnabled { get; set; }
            public string Server { get; set; } = "";
            public int Port { get; set; }
        }
    }
}

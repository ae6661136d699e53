using System.Net.Http;
using Shared.Debug;

namespace Shared.Proxy
{
    public class OsProxyConfig
    {
        public string AutoConfigUrl { get; set; } = "";
        public bool IsAutoConfigUrlEnabled { get; set; }
        public ProxyServer HttpProxy { get; set; } = new();
        public int TotalProxies => HttpProxy.IsEnabled ? 1 : 0;
        public string? ProxyOverride { get; set; }

        /// <summary>
        /// The script at AutoConfigUrl when that is enabled; otherwise, or when it can't be
        /// fetched, a script that sends everything to the HTTP proxy, or direct when none is set.
        /// </summary>
        public string GetProxyAutoConfigScript()
        {
            if (IsAutoConfigUrlEnabled && !string.IsNullOrEmpty(AutoConfigUrl))
            {
                try
                {
                    using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                    return http.GetStringAsync(AutoConfigUrl).GetAwaiter().GetResult();
                }
                catch (Exception e) when (e is HttpRequestException or TaskCanceledException or InvalidOperationException)
                {
                    Log.Warn($"Proxy auto-config script at '{AutoConfigUrl}' could not be fetched: {e.Message}");
                }
            }

            var proxy = HttpProxy.IsEnabled ? $"PROXY {HttpProxy.Server}:{HttpProxy.Port}" : "DIRECT";
            return $"function FindProxyForURL(url, host) {{\n\treturn \"{proxy}\";\n}}\n";
        }

        public class ProxyServer
        {
            public bool IsEnabled { get; set; }
            public string Server { get; set; } = "";
            public int Port { get; set; }
        }
    }
}

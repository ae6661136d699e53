using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public static class DnsSettingsContractExtensions
    {
        public static (List<string> DnsServers, List<string> DnsSearchDomains) ToDomainsExt(this List<DnsSettingsContract>? dnsSettings)
        {
            throw new NotImplementedException();
        }

        public static List<string> ToDomains(this List<DnsSettingsContract>? dnsSettings)
        {
            throw new NotImplementedException();
        }

        public static List<DnsIpRegistration> ToDnsIpRegistrations(this List<DnsSettingsContract>? dnsSettings)
        {
            throw new NotImplementedException();
        }
    }
}

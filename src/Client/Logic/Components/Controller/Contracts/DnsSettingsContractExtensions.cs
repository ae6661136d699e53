/*
 * Turns DNS settings entries into server lists, domain lists and per-domain address registrations.
 * Each method treats a null list as empty and returns an empty list.
 */
using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public static class DnsSettingsContractExtensions
    {
        /// <summary>
        /// All servers named by the settings, and the domains that have servers as search domains.
        /// </summary>
        public static (List<string> DnsServers, List<string> DnsSearchDomains) ToDomainsExt(this List<DnsSettingsContract>? dnsSettings)
        {
            var withServers = (dnsSettings ?? new()).Where(setting => setting.Servers is { Count: > 0 }).ToList();
            return (withServers.SelectMany(setting => setting.Servers!).Distinct().ToList(),
                withServers.Select(setting => setting.Domain).OfType<string>().Where(domain => domain != "").Distinct().ToList());
        }

        public static List<string> ToDomains(this List<DnsSettingsContract>? dnsSettings)
        {
            return (dnsSettings ?? new()).Select(setting => setting.Domain).OfType<string>()
                .Where(domain => domain != "").Distinct().ToList();
        }

        /// <summary>
        /// An entry needs a domain and at least one address; the missing address family is passed
        /// on as null.
        /// </summary>
        public static List<DnsIpRegistration> ToDnsIpRegistrations(this List<DnsSettingsContract>? dnsSettings)
        {
            return (dnsSettings ?? new())
                .Where(setting => !string.IsNullOrEmpty(setting.Domain) && (setting.Ipv4 != null || setting.Ipv6 != null))
                .Select(setting => new DnsIpRegistration { Domain = setting.Domain!, Ipv4 = setting.Ipv4!, Ipv6 = setting.Ipv6! })
                .ToList();
        }
    }
}

/*
 * Resolves a host name with a timeout given in seconds, blocking the caller until it finishes.
 */
using System.Net;

namespace Shared.Utility.Url;

public static class DNSLookup
{
    public static void Resolve(string host, int timeout, out IPHostEntry entry)
    {
        // Queries both address families when the OS supports IPv6 and only IPv4 otherwise; a
        // failed lookup surfaces from Wait as an AggregateException.
        var lookupTask = Dns.GetHostEntryAsync(host,
        System.Net.Sockets.Socket.OSSupportsIPv6 ? System.Net.Sockets.AddressFamily.Unspecified : System.Net.Sockets.AddressFamily.InterNetwork);
        if (!lookupTask.Wait(timeout * 1000))
            throw new IOException($"Timeout when looking up '{host}'.");

        entry = lookupTask.Result;
    }
}

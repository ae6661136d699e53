/*
 * Turns an API version number into an Accept header whose media type embeds the version, so
 * version 4 yields a vendor type ending in client-v4+json.
 */
using Shared.Http;

namespace Shared.Client.Logic.Components.Controller.Factory
{
    public static class HeaderFactory
    {
        public static HttpAcceptHeader CreateAcceptHeaderWithApiVersion(int version)
        {
            var header = CreateAcceptHeaderStringWithApiVersion(version);
            return new HttpAcceptHeader()
            {
                Accept = header,
            };

        }

        public static string CreateAcceptHeaderStringWithApiVersion(int version)
        {
            return $"application/vnd.torlavio.client-v{version}+json";
        }
    }
}

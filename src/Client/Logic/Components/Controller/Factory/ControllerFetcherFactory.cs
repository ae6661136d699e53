/*
 * Builds a fetcher for one controller address. It makes an Accept header carrying the requested
 * API version and gets a REST fetcher for the URL, source IP, CA certificate and timeout. It wraps
 * that fetcher together with the URL host only when the version equals SupportedApi; any other
 * version is logged and rejected.
 */
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Communication.Rpc.Fetcher.Factory;
using Shared.Debug;
using Shared.Http;

namespace Shared.Client.Logic.Components.Controller.Factory
{
    public class ControllerFetcherFactory
    {
        public const int SupportedApi = 4;

        public IControllerFetcher CreateControllerFetcher(int apiVersion, ControllerUrl controllerUrl, string? overrideSrcIp, string caCertificate, int connectionTimeout)
        {
            HttpAcceptHeader acceptHeader = HeaderFactory.CreateAcceptHeaderWithApiVersion(apiVersion);
            // The REST fetcher is built before the version check, so even a rejected version such
            // as 3 creates one before the warning and the exception.
            RestFetcher controllerFetcher = new MultiFetcherEndpoint(connectionTimeout).GetFetcher(controllerUrl, overrideSrcIp, caCertificate, acceptHeader);
            if (apiVersion == SupportedApi)
            {
                return new ControllerFetcher(controllerFetcher, controllerUrl.Url.Host);
            }

            Log.Warn($"No compatible controller API for '{apiVersion}'");
            throw new ApiVersionIncompatibleException(DisplayMessages.ApiIncompatibleError, null);
        }
    }
}

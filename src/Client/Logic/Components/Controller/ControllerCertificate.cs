using Shared.Client.Logic.Components.Controller.Types;

namespace Shared.Client.Logic.Components.Controller
{
    public static class ControllerCertificate
    {
        /// <summary>
        /// The secure storage key of a user's VPN certificate on one controller, e.g.
        /// "vpncert-ctrl.example.com-CN=alice,OU=Users".
        /// </summary>
        public static string CreateCertificateStorageName(ControllerUrl controllerUrl, string distinguishedName)
        {
            return $"vpncert-{controllerUrl.Url.Host}-{distinguishedName}";
        }
    }
}

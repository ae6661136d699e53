using Shared.Client.Logic.Components.Controller.Types;

namespace Shared.Client.Logic.Components.Controller
{
    public static class ControllerCertificate
    {
        public static string CreateCertificateStorageName(ControllerUrl controllerUrl, string distinguishedName)
        {
            throw new NotImplementedException();
        }
    }
}

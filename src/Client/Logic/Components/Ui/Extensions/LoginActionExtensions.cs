using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.Ui.Extensions
{
    public static class LoginActionExtensions
    {
        public static void SetAutoLoginOngoingIfApplicable(this ILoginAction action, bool autoLoginOngoing)
        {
            throw new NotImplementedException();
        }

        public static void RemoveErrorMessage(this ILoginAction action)
        {
            throw new NotImplementedException();
        }
    }
}

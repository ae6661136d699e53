using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.Ui.Extensions
{
    public static class LoginActionExtensions
    {
        /// <summary>
        /// Only login actions that can sign in by themselves have the flag; others are left alone.
        /// </summary>
        public static void SetAutoLoginOngoingIfApplicable(this ILoginAction action, bool autoLoginOngoing)
        {
            if (action is IAuthenticationsAction authenticationsAction)
            {
                authenticationsAction.AutoLoginOngoing = autoLoginOngoing;
            }
        }

        public static void RemoveErrorMessage(this ILoginAction action)
        {
            action.ErrorMessage = null;
        }
    }
}

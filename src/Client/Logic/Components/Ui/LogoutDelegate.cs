/*
 * Logout callback signature: whether to remove the credentials, plus an optional error message.
 */
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui
{
    public delegate void LogoutDelegate(bool removeCredentials, ErrorMessage? errorMessage);
}

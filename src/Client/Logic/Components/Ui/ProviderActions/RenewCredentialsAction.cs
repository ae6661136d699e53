/*
 * A renewal that takes a password, held as SecureBytes rather than as a string.
 */
using Shared.Cryptography;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class RenewCredentialsAction : RenewUserAction
    {
        public SecureBytes Password { get; set; }

        public override string Type => "renewCredentials";
    }
}

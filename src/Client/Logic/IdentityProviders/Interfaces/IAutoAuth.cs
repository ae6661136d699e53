/*
 * Reports whether a handler can renew a sign-in without asking the user.
 */
namespace Shared.Client.Logic.IdentityProviders.Interfaces;

public interface IAutoAuth
{
    bool AutoAuth { get; }
}

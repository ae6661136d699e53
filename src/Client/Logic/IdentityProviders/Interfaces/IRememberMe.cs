/*
 * Exposes whether a provider's sign-in is to be remembered.
 */
namespace Shared.Client.Logic.IdentityProviders.Interfaces;

public interface IRememberMe
{
    bool RememberMe { get; }
}

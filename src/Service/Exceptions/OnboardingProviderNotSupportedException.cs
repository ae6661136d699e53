/*
 * A ProviderNotSupportedException subtype, so handlers catching the base type also catch it.
 */
namespace Shared.Service.Exceptions;

public class OnboardingProviderNotSupportedException : ProviderNotSupportedException
{
	public OnboardingProviderNotSupportedException(string message) : base(message)
	{
	}
}

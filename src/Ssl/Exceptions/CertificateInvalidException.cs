/*
 * Signals an invalid certificate with a message chosen by whether the CA was wrong, and carries
 * whether login should be retried.
 */
using System.IO;

namespace Shared.Ssl.Exceptions;

public class CertificateInvalidException : IOException
{
	public CertificateInvalidException(bool retryLogin, bool invalidCa = false)
		: base(invalidCa ? "The server certificate is not issued by the expected CA." : "The certificate is invalid.")
	{
		RetryLogin = retryLogin;
		InvalidCa = invalidCa;
	}

	public bool RetryLogin { get; }

	public bool InvalidCa { get; }
}

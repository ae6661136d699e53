/*
 * An IOException subtype that only passes its message to the base class.
 */
using System.IO;

namespace Shared.Ssl.Exceptions;

public class SslConnectException : IOException
{
	public SslConnectException(string message) : base(message)
	{
	}
}

/*
 * An IOException subtype that only passes its message to the base class.
 */
using System.IO;

namespace Shared.Ssl.Exceptions;

public class DnsNotResolvedException : IOException
{
	public DnsNotResolvedException(string message) : base(message)
	{
	}
}

/*
 * An Exception subtype that only passes its message on; ServiceUiHandler catches it during login
 * and records the message.
 */
using System;

namespace Shared.Service.Exceptions;

public class ProviderNotSupportedException : Exception
{
	public ProviderNotSupportedException(string message) : base(message)
	{
	}
}

/*
 * Message-only exception that callers can catch by its specific type.
 */
using System;

namespace Shared.Client.Logic.Exceptions;

public class InvalidClaimsTokenException : Exception
{
    public InvalidClaimsTokenException(string message) : base(message)
    {
    }
}

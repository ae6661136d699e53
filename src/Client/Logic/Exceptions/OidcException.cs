/*
 * Message-only exception whose type lets callers catch this case separately.
 */
using System;

namespace Shared.Client.Logic.Exceptions;

public class OidcException : Exception
{
    public OidcException(string message)
        : base(message)
    {
    }
}

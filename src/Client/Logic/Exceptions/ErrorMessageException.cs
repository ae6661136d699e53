/*
 * Exception that also carries its message as an ErrorMessage value, with an optional code that
 * defaults to 0. The two-string constructor chains to the first one and adds a second ErrorMessage
 * for the extra text, always with code 0.
 */
using System;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Exceptions;

public class ErrorMessageException : Exception
{
    public ErrorMessageException(string message, int code = 0)
        : base(message)
    {
        ErrorMessage = new ErrorMessage(message, code);
    }

    public ErrorMessageException(string message, string extraMessage) : this(message)
    {
        ExtraErrorMessage = new ErrorMessage(extraMessage, 0);
    }

    public readonly ErrorMessage ErrorMessage;

    public readonly ErrorMessage ExtraErrorMessage;
}

/*
 * Exception with settable OtpMessage and Username properties, created through the parameterless
 * constructor.
 */
using System;

namespace Shared.Client.Logic.Exceptions;

public class OnBoardingOtpException : Exception
{
    public string OtpMessage { get; set; }
    public string Username { get; set; }
}

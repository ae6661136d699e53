using System;
using Shared.Http.Exceptions;

namespace Shared.Client.Logic.Components.Controller.Exceptions
{
    /// <summary>
    /// The OnBoarding login action can end in a exception in any of the following cases.
    ///   1. reconnect with on board cookie login
    ///   2. devices should need to re-MFA (renew) because of user admin settings
    /// </summary>
    public class OnBoardingLoginException : Exception
    {
        /// <summary>
        /// Carries no message or data. Catching the type is the whole signal.
        /// </summary>
        public OnBoardingLoginException()
        {

        }
    }

    /// <summary>
    /// This exception is thrown when Radius returns Reinitialize as grace period for failover has passed 
    /// and user should try certificate authentication with new credentials to the same site
    /// </summary>
    public class RadiusReinitializeException : Exception
    {
        public RadiusReinitializeException(HttpException exception, string? message) : base(exception.Message, exception)
        {
            ExtraMessage = message;
        }

        public string ExtraMessage { get; }
    }
}

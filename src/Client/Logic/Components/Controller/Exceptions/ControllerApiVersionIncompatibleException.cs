/*
 * Extends the API-version error with the highest and lowest versions the server reports it
 * accepts, copied once from its not-acceptable error body when the exception is built.
 */
using System;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.Logic.Exceptions;

namespace Shared.Client.Logic.Components.Controller.Exceptions
{
    public class ControllerApiVersionIncompatibleException : ApiVersionIncompatibleException
    {
        public int MaxVersion { get; }
        public int MinVersion { get; }

        /// <summary>
        /// errorContract must not be null, because both values are read from it here.
        /// </summary>
        public ControllerApiVersionIncompatibleException(string message, Exception? e, NotAcceptableRestErrorContract errorContract) : base(message, e)
        {
            MaxVersion = errorContract.MaxSupportedVersion;
            MinVersion = errorContract.MinSupportedVersion;
        }
    }

}

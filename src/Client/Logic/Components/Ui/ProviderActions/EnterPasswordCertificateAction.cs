using System;
using System.Security;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class EnterPasswordCertificateAction : UserAction
    {
        public RemedyProperties RemedyProperties { get; }
        /// <summary>
        /// Produces signed data on demand and, unlike the pin variant, takes no argument.
        /// </summary>
        public Func<SignedData> CreateSignedDataFunction { get; }

        public override string Type => STRING_TYPE;
        private const string STRING_TYPE = "enterPasswordCertificate";
    }
}

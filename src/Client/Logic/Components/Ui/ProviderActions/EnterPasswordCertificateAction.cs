/*
 * A user action of type enterPasswordCertificate that asks for a certificate password. It carries
 * the remedy properties and a callback that produces signed data without any argument, unlike the
 * PIN variant, whose callback takes a string.
 */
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
        public Func<SignedData> CreateSignedDataFunction { get; }

        public EnterPasswordCertificateAction(string id, string message, RemedyProperties remedyProperties,
            Func<SignedData> createSignedDataFunction, string groupId)
            : base(id, message, null, groupId)
        {
            RemedyProperties = remedyProperties;
            CreateSignedDataFunction = createSignedDataFunction;
        }

        public override string Type => STRING_TYPE;
        private const string STRING_TYPE = "enterPasswordCertificate";
    }
}

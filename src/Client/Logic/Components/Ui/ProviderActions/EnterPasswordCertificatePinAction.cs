/*
 * A user action of type enterPasswordCertificatePin. It carries the remedy properties and a
 * callback that turns a string into signed data. The settable Pin holds the entered value; nothing
 * in this class passes Pin to the callback.
 */
using System;
using System.Security;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class EnterPasswordCertificatePinAction : UserAction
    {
        public RemedyProperties RemedyProperties { get; }
        public Func<string, SignedData> CreateSignedDataFunction { get; }

        public EnterPasswordCertificatePinAction(string id, string message, RemedyProperties remedyProperties,
            Func<string, SignedData> createSignedDataFunction, string groupId)
            : base(id, message, null, groupId)
        {
            RemedyProperties = remedyProperties;
            CreateSignedDataFunction = createSignedDataFunction;
        }

        public string Pin { get; set; }

        public override string Type => STRING_TYPE;
        private const string STRING_TYPE = "enterPasswordCertificatePin";
    }
}

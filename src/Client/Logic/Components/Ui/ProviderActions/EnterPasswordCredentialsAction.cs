/*
 * A user action of type enterPasswordCredentials that asks for the account password, carrying the
 * remedy properties and the typed Password.
 */
using System;
using System.Security;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class EnterPasswordCredentialsAction : UserAction
    {
        public RemedyProperties RemedyProperties { get; }

        public string Password { get; set; }

        public EnterPasswordCredentialsAction(string id, string message, RemedyProperties remedyProperties, string groupId)
            : base(id, message, null, groupId)
        {
            RemedyProperties = remedyProperties;
        }

        public override string ToString()
        {
            // The password itself is never printed: any non-empty value shows as ***, while a null
            // or empty one shows as nothing.
            return $"RemedyProperties: {RemedyProperties}, Message: {Message}, Password: {(string.IsNullOrEmpty(Password) ? "" : "***")}";
        }

        public override string Type => STRING_TYPE;
        private const string STRING_TYPE = "enterPasswordCredentials";
    }
}

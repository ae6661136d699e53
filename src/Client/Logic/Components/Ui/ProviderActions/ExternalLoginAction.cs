/*
 * State of a login through an external provider: progress, username, provider, a switch-user flag
 * and an optional LiveAppInstance id.
 */
using System;
using Shared.Client.App.Interfaces;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class ExternalLoginAction : AuthenticationLoginAction
    {
        public bool LoginInProgress { get; set; }
        public string Username { get; set; }
        public string Provider { get; set; }
        public bool SwitchUser { get; set; }

        public Guid? LiveAppInstance { get; set; }
    }
}

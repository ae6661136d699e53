using System;
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.Controller.Types
{
    /// <summary>
    /// Consumable that will take consume the consumable to request new claims via a authentication process
    /// and other needed actions. 
    /// </summary>
    public class TokenRenewalConsumable : IConsumable
    {
        /// <summary>
        /// Done is stored as given, without a null check. The consumer decides when to invoke it.
        /// </summary>
        public TokenRenewalConsumable(Action done)
        {
            Done = done;
        }

        public Action Done { get; }
    }
}

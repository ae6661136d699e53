/*
 * Carries a message and the collective it belongs to as a consumable. It also has a flag for
 * full-screen display that only the GetFullScreen factory sets.
 */
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.Controller.Types
{
    /// <summary>
    /// Consumable that will display a MOTD to the user.
    /// </summary>
    public class MotdConsumable : IConsumable
    {
        public MotdConsumable(string collective, string message)
        {
            Message = message;
            Collective = collective;
        }

        public static MotdConsumable GetFullScreen(string collective, string message)
        {
            return new MotdConsumable(collective, message)
            {
                ShowFullscreen = true
            };
        }

        public string Message { get; }
        public string Collective { get; }
        /// <summary>
        /// The private init setter is reachable only inside this class, so the plain constructor
        /// always leaves this false.
        /// </summary>
        public bool ShowFullscreen { get; private init; }
    }
}

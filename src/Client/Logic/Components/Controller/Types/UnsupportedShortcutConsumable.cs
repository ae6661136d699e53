using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.Controller.Types
{
    /// <summary>
    /// Consumable that will display an unsupported shortcut notification.
    /// </summary>
    public class UnsupportedShortcutConsumable : IConsumable
    {
        /// <summary>
        /// Source is stored as given, without validation, and names what the notice reports.
        /// </summary>
        public UnsupportedShortcutConsumable(string source)
        {
            Source = source;
        }

        public string Source { get; }
    }
}

/*
 * Display settings handed with a consumable to every handler: fullscreen, name, dismissibility.
 */
namespace Shared.Client.Logic.Components.UserAction.Types;

public class ConsumableProperties
{
    public bool ShowFullscreen { get; set; }
    public string? DisplayName { get; set; }
    public bool Dismissible { get; set; }
}

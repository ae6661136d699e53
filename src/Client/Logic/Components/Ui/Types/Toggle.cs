/*
 * Four named values a UI setting can take, in this order.
 */
namespace Shared.Client.Logic.Components.Ui.Types
{
    public enum Toggle
    {
        ControlledByUser,
        Enabled,
        Disabled,
        Show
    }
}

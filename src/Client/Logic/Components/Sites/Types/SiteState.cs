/*
 * A site's tunnel state, derived by SiteStatus from the driver's status text.
 */
namespace Shared.Client.Logic.Components.Sites.Types
{
    public enum SiteState
    {
        Disconnected,
        Connected,
        Up
    }
}

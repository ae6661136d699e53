/*
 * Callback signature for a triggered app, identified by a possibly null id.
 */
namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public delegate void AppTriggeredDelegate(string? id);
}

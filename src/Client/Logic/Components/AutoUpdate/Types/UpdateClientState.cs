/*
 * The three states a client update can report: downloading, complete or error.
 */
namespace Shared.Client.Logic.Components.AutoUpdate.Types
{
    public enum UpdateClientState
    {
        Downloading,
        Complete,
        Error
    }
}

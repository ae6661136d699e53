/*
 * Declares a callback type that takes no arguments and returns a bool.
 */
namespace Shared.Client.Logic.Components.Controller
{
    public delegate bool RefreshSelectedProfileDelegate();
}

/*
 * The states of a profile switch, which StateContract sends to the UI by name.
 */
namespace Shared.Client.App;

public enum ProfileSwitching
{
    Done,
    Switching
}

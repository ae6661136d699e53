namespace Shared.Client.Logic;

/// <summary>
/// A state of a state logic; the logic prepares it on entry and discards it on exit.
/// </summary>
public interface IInternalState
{
}

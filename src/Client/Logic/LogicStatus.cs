/*
 * The two states of the logic: idle, or working.
 */
namespace Shared.Client.Logic;

public enum LogicStatus
{
    Idle,
    Working
}

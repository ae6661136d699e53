/*
 * Outcome of a step: succeeded, failed, aborted, or still continuing.
 */
namespace Shared.Base.Types;

public enum ProcessResult
{
    Success,
    Failed,
    Aborted,
    Continue
}

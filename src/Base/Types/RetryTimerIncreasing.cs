namespace Shared.Base.Types;

/// <summary>
/// A retry timer whose wait doubles with each restart, from the minimum up to the maximum. Reset
/// brings it back to the minimum.
/// </summary>
public class RetryTimerIncreasing : RetryTimer
{
    private readonly int _minSeconds;
    private readonly int _maxSeconds;
    private bool _started;

    public RetryTimerIncreasing(int minRetryTimeSeconds, int maxRetryTimeSeconds, Behavior behavior)
        : base(minRetryTimeSeconds, behavior)
    {
        _minSeconds = minRetryTimeSeconds;
        _maxSeconds = maxRetryTimeSeconds;
    }

    public RetryTimerIncreasing(int minSeconds, int maxSeconds)
        : this(minSeconds, maxSeconds, Behavior.Normal)
    {
    }

    public override void RestartTimer(Time currentTime, Behavior behavior)
    {
        if (_started)
            TimeoutSeconds = Math.Min(Math.Max(TimeoutSeconds * 2, 1), _maxSeconds);
        _started = true;
        base.RestartTimer(currentTime, behavior);
    }

    public override void Reset()
    {
        TimeoutSeconds = _minSeconds;
        _started = false;
        base.Reset();
    }
}

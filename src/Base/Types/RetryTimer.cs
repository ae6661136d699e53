namespace Shared.Base.Types;

/// <summary>
/// Gates repeated work. A timer in Normal behavior is not running and has always timed out, so the
/// work runs at once. RestartTimer starts it (Inactive): the work then waits until the timeout and
/// any added buffer have passed. Reset stops it again. ForceNeverTimeout stops the work for good.
/// </summary>
public class RetryTimer
{
    public enum Behavior
    {
        Normal,
        Inactive,
        ForceNeverTimeout
    }

    private double _startSeconds;
    private int _bufferSeconds;

    public RetryTimer(int timeoutSeconds, Behavior behavior = Behavior.Normal)
    {
        TimeoutSeconds = timeoutSeconds;
        TimeoutBehavior = behavior;
        _startSeconds = double.NegativeInfinity;
    }

    public Behavior TimeoutBehavior { get; set; }

    protected int TimeoutSeconds { get; set; }

    public bool HasTimedOut(Time currentTime)
    {
        return TimeoutBehavior switch
        {
            Behavior.Normal => true,
            Behavior.ForceNeverTimeout => false,
            _ => currentTime.Seconds >= _startSeconds + TimeoutSeconds + _bufferSeconds
        };
    }

    public void RestartTimer(Time currentTime)
    {
        RestartTimer(currentTime, TimeoutBehavior == Behavior.ForceNeverTimeout ? Behavior.ForceNeverTimeout : Behavior.Inactive);
    }

    public virtual void RestartTimer(Time currentTime, Behavior behavior)
    {
        _startSeconds = currentTime.Seconds;
        TimeoutBehavior = behavior;
    }

    public virtual void Reset()
    {
        TimeoutBehavior = Behavior.Normal;
        _bufferSeconds = 0;
    }

    /// <summary>
    /// Lengthens every wait until the next Reset.
    /// </summary>
    public void AddTimeoutBuffer(int safetyBufferInSeconds)
    {
        _bufferSeconds += safetyBufferInSeconds;
    }
}

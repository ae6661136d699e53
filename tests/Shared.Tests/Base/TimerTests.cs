/*
 * Unit tests that drive the retry timers with explicit Time values, so each expected wait is an
 * exact threshold, and that check how a BlockingTimeout wait ends on Cancel.
 */
using Shared.Base.Types;
using Xunit;

namespace Shared.Tests.Base;

public class TimerTests
{
    [Fact]
    public void RetryTimerRunsAtOnceThenWaitsAfterARestartUntilReset()
    {
        var timer = new RetryTimer(10);

        // Before any restart the timer counts as timed out, so the first attempt runs at once.
        // After the restart at 100, the wait of 10 ends exactly at 110.
        Assert.True(timer.HasTimedOut(new Time(0)));
        timer.RestartTimer(new Time(100));
        Assert.False(timer.HasTimedOut(new Time(109)));
        Assert.True(timer.HasTimedOut(new Time(110)));

        timer.RestartTimer(new Time(200));
        timer.Reset();
        Assert.True(timer.HasTimedOut(new Time(200)));
    }

    [Fact]
    public void RetryTimerBufferLengthensTheWaitAndForceNeverTimeoutStopsIt()
    {
        var timer = new RetryTimer(10);
        // The buffer of 3 adds to the base 10. Restarted at 0, the timer is still waiting at 12
        // and times out at 13.
        timer.AddTimeoutBuffer(3);
        timer.RestartTimer(new Time(0));
        Assert.False(timer.HasTimedOut(new Time(12)));
        Assert.True(timer.HasTimedOut(new Time(13)));

        timer.TimeoutBehavior = RetryTimer.Behavior.ForceNeverTimeout;
        timer.RestartTimer(new Time(20));
        Assert.False(timer.HasTimedOut(new Time(10000)));
    }

    [Fact]
    public void IncreasingTimerDoublesUpToItsMaximumAndResetsToItsMinimum()
    {
        var timer = new RetryTimerIncreasing(minSeconds: 1, maxSeconds: 3);
        var waits = new List<int>();
        for (var i = 0; i < 4; i++)
        {
            timer.RestartTimer(new Time(0));
            // Each restart at 0 records the first second from 0 to 9 at which the timer has timed
            // out, which is its current wait. The waits run 1, then 2, then 4 capped to the
            // maximum 3, then 3 again.
            waits.Add(Enumerable.Range(0, 10).First(second => timer.HasTimedOut(new Time(second))));
        }
        Assert.Equal([1, 2, 3, 3], waits);

        timer.Reset();
        timer.RestartTimer(new Time(0));
        Assert.True(timer.HasTimedOut(new Time(1)));
    }

    [Fact]
    public void BlockingTimeoutCancelEndsTheWaitUntilReset()
    {
        using var timeout = new BlockingTimeout(10000);
        var waiting = Task.Run(timeout.Timeout);
        // The sleep lets the task start waiting before Cancel. After Cancel, both the waiting task
        // and a later Timeout call throw.
        Thread.Sleep(100);
        timeout.Cancel();
        Assert.Throws<OperationCanceledException>(() => waiting.GetAwaiter().GetResult());
        Assert.Throws<OperationCanceledException>(timeout.Timeout);

        timeout.Reset();
        using var shortTimeout = new BlockingTimeout(50);
        shortTimeout.Timeout();
    }
}

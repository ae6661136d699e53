using System.Diagnostics;

namespace Shared.Base.Types;

/// <summary>
/// A point in time, in seconds since the process started. The loop hands one to every part, so
/// all of them judge their timers by the same moment.
/// </summary>
public class Time
{
    private static readonly Stopwatch SinceStart = Stopwatch.StartNew();
    private static readonly DateTimeOffset Start = DateTimeOffset.Now;

    public Time(double seconds)
    {
        Seconds = seconds;
    }

    public double Seconds { get; }

    public static Time GetTimeInSecondsSinceStart()
    {
        return new Time(SinceStart.Elapsed.TotalSeconds);
    }

    public DateTimeOffset ToDateTimeOffset()
    {
        return Start.AddSeconds(Seconds);
    }

    public override string ToString() => $"{Seconds:0.###}s";
}

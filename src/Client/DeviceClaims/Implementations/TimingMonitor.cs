/*
 * Detects system sleep or long stalls by checking wall-clock gaps on a background thread. Each
 * round the thread sleeps sleepTimeMillis and flags sleep when the measured gap exceeds sleep plus
 * buffer, then ends. The flag stays set until the next Start. Stop asks the thread to end, waits,
 * interrupts it if needed and clears it, so Start can be called again. The clock comes from
 * ITimeProvider.
 */
using System.Threading;
using Shared.Debug;

namespace Shared.Client.DeviceClaims.Implementations;

public class TimingMonitor : IDisposable
{
    private readonly int _sleepTimeMillis;
    private readonly int _maxRunTime;

    private readonly ITimeProvider _timeProvider;
    private Thread? _monitoringThread;

    /// <summary>
    /// Volatile so that writes made by Stop and by the monitoring thread are seen by the other
    /// thread without locking.
    /// </summary>
    private volatile bool _stopRequested;
    private volatile bool _sleepDetected;

    private bool _disposed;

    public TimingMonitor(int sleepTimeMillis = 1000, int bufferTimeMillis = 500, ITimeProvider? timeProvider = null)
    {
        _sleepTimeMillis = sleepTimeMillis;
        // With the defaults the limit is 1000 + 500 = 1500 ms.
        _maxRunTime = _sleepTimeMillis + bufferTimeMillis;
        _timeProvider = timeProvider ?? new SystemTimeProvider();
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        Stop();
        _disposed = true;
    }

    public bool SleepDetected()
    {
        // Also throws after Stop, because Stop clears the thread reference.
        if (_monitoringThread == null)
        {
            throw new ThreadStateException("Monitoring thread not started.");
        }

        return _sleepDetected;
    }

    public void Start()
    {
        if (_monitoringThread != null)
        {
            throw new InvalidOperationException("Monitor is already started.");
        }

        _stopRequested = false;
        _sleepDetected = false;

        _monitoringThread = new Thread(() =>
        {
            try
            {
                DateTime lastTimestamp = _timeProvider.UtcNow;
                while (!_stopRequested)
                {
                    Thread.Sleep(_sleepTimeMillis);
                    if (_stopRequested)
                    {
                        break;
                    }

                    DateTime currentTimestamp = _timeProvider.UtcNow;

                    TimeSpan timeDifference = currentTimestamp - lastTimestamp;
                    // With the defaults, a 1000 ms sleep measured as 2300 ms exceeds 1500 ms and
                    // counts as sleep, while 1020 ms does not.
                    if (timeDifference.TotalMilliseconds > _maxRunTime)
                    {
                        _sleepDetected = true;
                        break;
                    }

                    lastTimestamp = currentTimestamp;
                }
            }
            catch (ThreadInterruptedException)
            {
                Log.Debug("Monitoring thread interrupted.");
            }
            catch (Exception e)
            {
                Log.Error($"Unexpected error while monitoring: {e.Message}");
            }
        })
        {
            IsBackground = true,
            Name = "TimingMonitorThread"
        };

        _monitoringThread.Start();
    }

    public void Stop()
    {
        // If the thread has already ended, for instance after detecting sleep, Stop returns here
        // without clearing the reference.
        if (_monitoringThread is not { IsAlive: true })
        {
            return;
        }

        _stopRequested = true;
        // Waits up to two sleep periods, enough for one Sleep to finish and the loop to see the
        // stop flag.
        if (!_monitoringThread.Join(_sleepTimeMillis * 2))
        {
            Log.Warn("Thread join timeout reached. Interrupting thread...");
            _monitoringThread.Interrupt();
        }

        _monitoringThread.Join();
        _monitoringThread = null;
    }
}

/*
 * Abstracts the clock and timers: UtcNow reads the current time, and CreateTimer makes a named
 * disposable timer with an interval, auto-reset, an enable switch and an Elapsed event.
 */
using System;

namespace RemoteControl.MSPA.Utils
{
    public interface ITimeUtility
    {
        DateTimeOffset UtcNow { get; }

        ITimer CreateTimer(string name);
    }

    public interface ITimer : IDisposable
    {
        bool AutoReset { get; set; }
        
        bool Enabled { get; set; }
        
        TimeSpan Interval { get; set; }

        event Action Elapsed;
    }
}

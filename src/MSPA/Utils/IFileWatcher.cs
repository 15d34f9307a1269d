/*
 * A disposable watcher whose events are awaited one at a time, each wait bounded by a timeout and
 * a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RemoteControl.MSPA.Utils
{
    public interface IFileWatcher : IDisposable
    {
        Task<EventArgs> GetNextEvent(TimeSpan timeout, CancellationToken cancellationToken);
    }
}

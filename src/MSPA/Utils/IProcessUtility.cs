/*
 * Runs a program with arguments asynchronously under a timeout and a cancellation token, yielding
 * an integer result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RemoteControl.MSPA.Utils
{
    public interface IProcessUtility
    {
        Task<int> ExecuteProcess(string fileName, string arguments, TimeSpan timeout, CancellationToken cancellationToken);
    }
}

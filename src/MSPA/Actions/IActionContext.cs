/*
 * Gives an action its current and forced modes, config versions and cancellation token; only the
 * last-applied version is writable.
 */
using System.Threading;

namespace RemoteControl.MSPA.Actions
{
    public interface IActionContext
    {
        ActionMode CurrentMode { get; }

        ActionMode ForcedMode { get; }

        int CurrentConfigVersion { get; }

        int LastAppliedConfigVersion { get; set; }

        CancellationToken CancellationToken { get; }
    }
}

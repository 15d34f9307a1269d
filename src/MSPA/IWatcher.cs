/*
 * Declares an asset-update event delegate and a watcher that registers for changes, stops
 * monitoring and reports whether it is registered.
 */
using System;

namespace RemoteControl.MSPA
{
    public delegate void UpdateMSPAAssetEvent(object sender, EventArgs e);

    public interface IWatcher
    {
        void RegisterForChanges();
        void StopMonitoring();
        bool WatcherIsRegistered();
    }
}

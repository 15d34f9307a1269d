/*
 * Lists the file events that can be watched, and declares a factory that creates a watcher for one
 * event, given a path, a filter and a file-name predicate.
 */
namespace RemoteControl.MSPA.Utils
{
    using System;

    public enum FileWatcherEvent
    {
        Created,
        Deleted,
        Changed
    }

    public interface IFileUtility
    {
        IFileWatcher CreateFileWatcher(string path, string filter, FileWatcherEvent watchedEvent, Predicate<string> fileNameMatcher);
    }
}

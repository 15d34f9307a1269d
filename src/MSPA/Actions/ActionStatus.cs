/*
 * Enumerates action outcomes: one success plus failures for install, uninstall, config, missing
 * prerequisites and service state.
 */
namespace RemoteControl.MSPA.Actions
{
    public enum ActionStatus
    {
        Success,
        InstallFailed,
        UninstallFailed,
        ConfigApplyFailed,
        InstallerMissing,
        SecretMissing,
        ServerUniqueIdMissing,
        ServiceMissing,
        ServiceNotRunning
    }
}

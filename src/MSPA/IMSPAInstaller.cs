/*
 * Runs an installer from a path, checks for an existing install, and compares against a given SIS
 * version.
 */
namespace RemoteControl.MSPA
{
    public interface IMSPAInstaller
    {
        MSPAProcessReturnInfo Install(string installerPath, bool installAnyway);
        bool IsAlreadyInstalled();
        bool IsSISVersionHigher(string sisVersion);
    }
}

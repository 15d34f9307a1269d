/*
 * Runs the MSPA uninstall and returns information about that process.
 */
namespace RemoteControl.MSPA
{
    public interface IMSPAUninstaller
    {
        MSPAProcessReturnInfo Uninstall();
    }
}

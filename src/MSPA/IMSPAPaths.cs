/*
 * Supplies the MSPA file system locations: config and install folders, service executable, install
 * and uninstall lock files, and the uninstaller.
 */
namespace RemoteControl.MSPA
{
    public interface IMSPAPaths
    {
        string GetConfigFolder();

        string GetInstallFolder();

        string GetServiceExecutablePath();

        string GetServiceInstallLockPath();

        string GetServiceUninstallLockPath();

        string GetUninstallerPath();
    }
}

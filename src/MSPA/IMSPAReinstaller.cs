/*
 * Decides whether MSPA needs reinstalling, tracking a recovery step by ref, and performs the
 * reinstall.
 */
namespace RemoteControl.MSPA
{
    public interface IMSPAReinstaller
    {
        bool DetectIfReinstallNecessary(ref int recoveryStep);

        bool IsReinstallNecessary();

        void PerformReinstall();
    }
}

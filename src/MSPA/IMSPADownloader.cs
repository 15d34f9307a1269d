/*
 * Fetches the MSPA agent for a file component, optionally forced, returning success and the path.
 */
using dradaria.agent.framework.Communication;

namespace RemoteControl.MSPA
{
    public interface IMSPADownloader
    {
        bool DownloadMSPAAgent(GenericFileComponent fileComponent, bool forceDownload, out string downloadPath);
    }
}

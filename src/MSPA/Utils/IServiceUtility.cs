/*
 * Queries Windows services by name: whether each one is installed and its current
 * ServiceControllerStatus.
 */
using System.ServiceProcess;

namespace RemoteControl.MSPA.Utils
{
    public interface IServiceUtility
    {
        bool IsServiceInstalled(string serviceName);
        ServiceControllerStatus GetServiceStatus(string serviceName);
    }
}

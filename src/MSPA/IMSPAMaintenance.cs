/*
 * Starts and stops MSPA maintenance and takes in configuration data as a T_Config array.
 */
namespace RemoteControl.MSPA
{
    using dradaria.agent.framework.serverproxy;

    public interface IMSPAMaintenance
    {
        void Start();

        void Stop();

        void DealWithConfig(T_Config[] mspaConfigData);
    }
}

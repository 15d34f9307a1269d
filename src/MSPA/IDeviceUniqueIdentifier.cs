/*
 * Contract for returning this device's identifier as a string.
 */
namespace RemoteControl.MSPA
{
    public interface IDeviceUniqueIdentifier
    { 
        string GetDeviceIdentifier();
    }
}

namespace RemoteControl.MSPA
{
    /// <summary>
    /// Maintenance of the remote control agent; its actions log under this type
    /// </summary>
    public class MSPAMaintenanceV2
    {
    }
}

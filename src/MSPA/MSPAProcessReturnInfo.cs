namespace RemoteControl.MSPA
{
    /// <summary>
    /// Outcome of an installer or uninstaller process
    /// </summary>
    public class MSPAProcessReturnInfo
    {
    }
}

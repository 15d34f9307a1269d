/*
 * Lists the modes an action can run in: Unknown, Install or Uninstall.
 */
namespace RemoteControl.MSPA.Actions
{
    public enum ActionMode
    {
        Unknown,
        Install, 
        Uninstall
    }
}

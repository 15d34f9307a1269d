/*
 * Maps an ActionMode to the IAction that carries it out.
 */
namespace RemoteControl.MSPA.Actions
{
    public interface IActionFactory
    {
        IAction GetAction(ActionMode mode);
    }
}

/*
 * Contract for a named action that runs asynchronously against a context and yields a status.
 */
using System.Threading.Tasks;

namespace RemoteControl.MSPA.Actions
{
    public interface IAction
    {
        string Name { get; }
        Task<ActionStatus> Execute(IActionContext context);
    }
}

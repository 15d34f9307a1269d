using System;
using System.Threading.Tasks;
using dradaria.agent.framework;
using log4net;

namespace RemoteControl.MSPA.Actions
{
    /// <summary>
    /// An action composed of multiple simpler actions
    /// </summary>
    internal sealed class CompositeAction : IAction
    {
        private readonly IAction[] _actions;

        private readonly IAgentLog _logger = new AgentLog(LogManager.GetLogger(typeof(MSPAMaintenanceV2)));

        /// <summary>
        /// Construct a new composite action that will set of the execution of other simpler actions
        /// </summary>
        /// <param name="name">The name of the composite acton</param>
        /// <param name="actions">Actions implementing the logic</param>
        public CompositeAction(string name, IAction[] actions)
        {
            // A null array or any null element is rejected. An empty array is accepted, and
            // Execute then reports Success without running anything.
            if (actions == null || Array.IndexOf(actions, null) >= 0)
            {
                throw new ArgumentException("Cannot be null or empty", "actions");
            }

            // The array is kept by reference, so later changes the caller makes through it reach
            // Execute.
            _actions = actions;
            // For example "Setup" gives "Composite<Setup>"; a null or empty name gives
            // "Composite".
            Name = string.IsNullOrEmpty(name) ? "Composite" : string.Format("Composite<{0}>", name);
        }
        
        public string Name { get; private set; }

        internal IAction[] Actions
        {
            get { return _actions;}
        }

        /// <summary>
        /// Execute actions sequentially in the order in which they were passed to the constructor. If any action
        /// reports an erroneous status then the execution of actions is discontinued and the erroneous
        /// respective status is reported.
        /// </summary>
        /// <param name="context">The action context result of prior actions</param>
        /// <returns>Success or an error status</returns>
        public async Task<ActionStatus> Execute(IActionContext context)
        {
            foreach (var action in _actions)
            {
                _logger.DebugFormat("{0}[{1}]: Executing action", Name, action.Name);
                var result = await action.Execute(context);
                _logger.DebugFormat("{0}[{1}]: Action reported result: {2}", Name, action.Name, result);

                // The first non-success status stops the loop, so later actions never run.
                // Exceptions thrown by an action propagate to the caller.
                if (result != ActionStatus.Success)
                {
                    return result;
                }
            }

            return ActionStatus.Success;       
        }
    }
}

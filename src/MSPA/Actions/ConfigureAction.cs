/*
 * Writes the agent's configuration file only when the context's current config version differs
 * from the last applied one, retrying a bounded number of times with a delay between attempts. On
 * success it stores that version in the context so later runs skip the write; if every attempt
 * throws, it returns ConfigApplyFailed instead of letting the exception escape.
 */
using System;
using dradaria.agent.framework;
using log4net;
using System.IO;
using System.Threading.Tasks;

namespace RemoteControl.MSPA.Actions
{
    /// <summary>
    /// Action for configuring the remote control agent
    /// </summary>
    internal sealed class ConfigureAction : IAction
    {
        private const string ConfigFileName = "tmpfs0.bin";

        private readonly IMSPAPaths _mspaPaths;
        private readonly IMSPAAgentParametersSerializer _mspaAgentParamsSerializer;
        private readonly IAgentLog _logger = new AgentLog(LogManager.GetLogger(typeof(MSPAMaintenanceV2)));

        /// <summary>
        /// Create new configuration action
        /// </summary>
        /// <param name="mspaPaths">Paths resolver</param>
        /// <param name="mspaAgentParamsSerializer">Parameter serializer</param>
        public ConfigureAction(IMSPAPaths mspaPaths, IMSPAAgentParametersSerializer mspaAgentParamsSerializer)
        {
            _mspaPaths = mspaPaths;
            _mspaAgentParamsSerializer = mspaAgentParamsSerializer;
            // With these defaults there are three attempts and a five-second wait before the
            // second and third, so up to ten seconds of delay in total.
            RetryInterval = TimeSpan.FromSeconds(5);
            AttemptLimit = 3;
        }

        public string Name 
        {
            get { return "Configure"; }
        }

        internal TimeSpan RetryInterval { get; set; }

        internal int AttemptLimit { get; set; }

        public async Task<ActionStatus> Execute(IActionContext context)
        {
            var currentVersion = context.CurrentConfigVersion;
            if (context.LastAppliedConfigVersion == currentVersion)
            {
                _logger.DebugFormat("{0}: No configuration changes: current version {1}", Name, currentVersion);
                return ActionStatus.Success;
            }

            _logger.InfoFormat("{0}: Configuration change detected: current version {1}, last applied version {2}", Name, currentVersion, context.LastAppliedConfigVersion);
            // If AttemptLimit is zero or negative the loop never runs and the method reports
            // ConfigApplyFailed without writing anything.
            for (var attempt = 1; attempt <= AttemptLimit; attempt++)
            {
                if (attempt > 1)
                {
                    // The wait sits outside the try, so cancelling the token ends the action with
                    // an exception instead of being counted as a failed attempt.
                    await Task.Delay(RetryInterval, context.CancellationToken);
                }
		
                try
                {
                    // The path is built inside the try, so an exception from resolving the folder
                    // is also retried.
                    var path = Path.Combine(_mspaPaths.GetConfigFolder(), ConfigFileName);
                    _logger.InfoFormat("{0}: Writing configuration file: '{1}'", Name, path);
                    _mspaAgentParamsSerializer.SerializeAgentParameters(path);
                    _logger.InfoFormat("{0}: Configuration file written successfully", Name);
                    // The version is recorded only after the write succeeds, so a failed run tries
                    // again next time.
                    context.LastAppliedConfigVersion = currentVersion;
                    return ActionStatus.Success;
                }
                catch (Exception e)
                {
                    if (attempt < AttemptLimit)
                    {
                        _logger.WarnFormat("{0}: Configuring failed on attempt {1}/{2}, will retry: {3}", Name, attempt, AttemptLimit, e);
                    }
                    else
                    {
                        _logger.ErrorFormat("{0}: Configuring failed after {1} attempt(s): {2}", Name, attempt, e);
                    }
                }
            }

            return ActionStatus.ConfigApplyFailed;
        }
    }
}

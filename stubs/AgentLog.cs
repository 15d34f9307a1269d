// Stand-in for the host agent's framework: the agent's logger, passing each call to log4net.
using System;
using log4net;

namespace dradaria.agent.framework
{
    /// <summary>
    /// The agent's logger
    /// </summary>
    public interface IAgentLog
    {
        bool IsErrorEnabled { get; }

        void Debug(object message);

        void Info(object message);

        void Warn(object message, Exception exception);

        void Error(object message);

        void Error(object message, Exception exception);

        void DebugFormat(string format, params object[] args);

        void InfoFormat(string format, params object[] args);

        void WarnFormat(string format, params object[] args);

        void ErrorFormat(string format, params object[] args);
    }

    /// <summary>
    /// Agent logger writing to a log4net logger
    /// </summary>
    public class AgentLog : IAgentLog
    {
        private readonly ILog _log;

        /// <summary>
        /// Create a logger writing to the given log4net logger
        /// </summary>
        /// <param name="log">The log4net logger</param>
        public AgentLog(ILog log)
        {
            _log = log;
        }

        public bool IsErrorEnabled
        {
            get { return _log.IsErrorEnabled; }
        }

        public void Debug(object message)
        {
            _log.Debug(message);
        }

        public void Info(object message)
        {
            _log.Info(message);
        }

        public void Warn(object message, Exception exception)
        {
            _log.Warn(message, exception);
        }

        public void Error(object message)
        {
            _log.Error(message);
        }

        public void Error(object message, Exception exception)
        {
            _log.Error(message, exception);
        }

        public void DebugFormat(string format, params object[] args)
        {
            _log.DebugFormat(format, args);
        }

        public void InfoFormat(string format, params object[] args)
        {
            _log.InfoFormat(format, args);
        }

        public void WarnFormat(string format, params object[] args)
        {
            _log.WarnFormat(format, args);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            _log.ErrorFormat(format, args);
        }
    }
}

/*
 * Declares the remote-control configuration contract: a config version, a maintenance permission
 * and timer interval, and a long set of MSPA agent settings covering authentication, local user
 * approval, display, ports, language and install checks, plus Save. Seven properties are get-only,
 * and callers can set every other one.
 */
namespace RemoteControl
{
    using System.Security.Cryptography;

    using dradaria.agent.framework;

    using log4net;

    public interface IRCConfig
    {
        int ConfigVersion { get; }

        bool IsMaintenanceAllowed { get; }

        /// <summary>
        /// Unsigned, so an implementation cannot report a negative interval.
        /// </summary>
        uint MaintenanceTimerIntervalSeconds { get; }

        System.TriState IsRSMEnabled { get; set; }

        string MSPAActionAfterUserApprovalTimeout { get; set; }

        bool MSPAAllowEmptyPassword { get; set; }

        bool MSPAAllowRDPTunnel { get; set; }

        bool MSPAAllowRestrictedUserLogin { get; set; }

        bool MSPAAllowTCPPortForwarding { get; set; }
        bool MSPADisableAdvancedDisplayOptions { get; set; }

        bool MSPAAutoDetectHWAcceleration { get; set; }

        string MSPALang { get; set; }

        bool MSPALimitCPUUsage { get; set; }

        string MSPALocalUserApprovalMessage { get; set; }

        int MSPALocalUserApprovalTimeout { get; set; }

        bool MSPALockComputerOnSessionEnd { get; set; }

        bool MSPAOptimizeDisplay { get; set; }

        string MSPAPassword { get; set; }


        bool MSPARequireLocalUserApproval { get; set; }

        string MSPASecretKey { get; set; }

        string MSPAServerUniqueID { get; set; }

        int MSPATCPServerPort { get; set; }

        string MSPAAuthenticationMethod { get; set; }

        bool MSPAVisualIndicator { get; set; }

        bool MSPAAllowInstall { get; set; }

        /// <summary>
        /// This and the next three timing values are get-only, so callers of this interface cannot
        /// change them.
        /// </summary>
        int MSPAInstallCheckInterval { get; }

        int MSPAAllowedReinstallationAttempts { get; }

        int MSPAReinstallationCheckPeriodMinutes { get; }

        int MSPADelayBeforeCheckForReinstallationMinutes { get; }

        void Save();
    }

}

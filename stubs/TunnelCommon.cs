// Stand-in for the host agent's framework: the tunnel types that the agent hands to its tunnel modules.
using System;

namespace dradaria.agent.module.tunnel_common
{
    /// <summary>
    /// Where an SSH tunnel connects and what it forwards
    /// </summary>
    public class SSHTunnelInfo
    {
        public string ServerHost { get; set; }

        public string SSHUsername { get; set; }

        public string SSHPassword { get; set; }

        public string PrivateKeyDirectory { get; set; }

        public string OpenSSHStylePrivateKey { get; set; }

        public int ServerPort { get; set; }

        public string TargetHost { get; set; }

        public int TargetPort { get; set; }
    }

    /// <summary>
    /// Identifies a tunnel opened for a remote control task
    /// </summary>
    public class TunnelID
    {
        public enum TunnelType
        {
            SSH
        }

        public enum RemoteControlType
        {
            RemoteDesktop,
            MTS
        }

        public TunnelID(int remoteControlTaskID, TunnelType tunnelType, RemoteControlType remoteControlType)
        {
            RemoteControlTaskID = remoteControlTaskID;
        }

        public int RemoteControlTaskID { get; private set; }
    }
}

namespace dradaria.agent.module.tunnel_common.interfaces
{
    /// <summary>
    /// A tunnel that the agent tracks
    /// </summary>
    public interface ITunnel
    {
        TunnelID TunnelID { get; }

        DateTime LastUpdated { get; }

        bool isStarted();

        bool isStopped();
    }
}

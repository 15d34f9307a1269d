/*
 * Defines the connection outcomes, authentication choice, target location, control type enums and
 * a disconnect callback, plus ISSHTunnel, which extends ITunnel with Connect by a chosen
 * authentication mode, Close and Disconnect.
 */
using dradaria.agent.module.tunnel_common.interfaces;

namespace RemoteControl
{
    public enum TunnelConnectionResult
    {
        Success,
        UnknownFailure,
        AuthenticationFailure,
        PortForwardingError,
    }

    public enum AuthenticationMode
    {
        Key,
        Password
    };

    public enum RemoteControlTargetLocationType
    {
        Local,
        Remote
    };
    public enum RemoteControlType { RemoteDesktop = 0, Other = 1 };

    public delegate void TunnelDisconnectedEventHandler(ISSHTunnel tunnel);

    public interface ISSHTunnel : ITunnel
    {
        TunnelConnectionResult Connect(AuthenticationMode authenticationMode);

        void Close();

        void Disconnect();
    }
}

/*
 * Opens SSH tunnels with SSH.NET for remote-control tasks. Connect builds connection settings from
 * SSHTunnelInfo using a private key file, an in-memory key or a password, checks the server's host
 * key against a known_hosts file shared by all tunnels, connects, and asks the server to forward
 * its loopback ServerPort back to TargetHost:TargetPort. Failures become TunnelConnectionResult
 * values, and the one-argument Connect wraps anything that still escapes in SSHConnectException.
 * Connect sets the session field, which the status members read, so they report stopped until a
 * Connect has run. Disconnect closes the session and raises TunnelDisconnected, and a console
 * program in the nested Test namespace uses the same host key check.
 */
using System;
using dradaria.agent.framework;

namespace RemoteControl
{
    using System.Diagnostics;

    using Renci.SshNet;
    using Renci.SshNet.Common;

    using System.Net;

    using dradaria.agent.module.tunnel_common;
    using dradaria.agent.module.tunnel_common.interfaces;

    using System.IO;

    /// <summary>
    /// Each instance holds one session for one remote-control task, and every call to Connect
    /// replaces that session.
    /// </summary>
    public class SharpSSHTunnel : ISSHTunnel
    {
        #region Instance fields
        /// <summary>
        /// Null until the first Connect and reassigned by each later one; LastUpdated, isStarted,
        /// isStopped and OnSessionDisconnected all read it.
        /// </summary>
        private SshClient session;

        private SSHTunnelInfo tunnelInfo;
        private TunnelID tunnelID;
        /// <summary>
        /// Stamped when each Connect attempt ends, so it holds DateTime.MinValue until the first
        /// attempt.
        /// </summary>
        private DateTime lastUpdated;
        private readonly RemoteControlType remoteControlType;
        #endregion

        #region Properties

        public TunnelID TunnelID
        {
            get { return tunnelID; }
        }

        public DateTime LastUpdated
        {
            // While connected this reports the current time, so a live tunnel always looks fresh;
            // otherwise it falls back to the end of the last Connect attempt.
            get { return (session != null && session.IsConnected) ? DateTime.Now : lastUpdated; }
        }
        #endregion

        /// <summary>
        /// isStarted and isStopped are exact opposites: with no session, or with a dropped one,
        /// isStopped is true.
        /// </summary>
        public bool isStarted()
        {
            return this.session != null && this.session.IsConnected;
        }

        public bool isStopped()
        {
            return this.session == null || this.session.IsConnected == false;
        }
        #region Public methods

        AgentLog logger = new AgentLog(log4net.LogManager.GetLogger(typeof(SharpSSHTunnel)));

        /// <summary>
        /// Any type other than RemoteDesktop, Other included, yields an MTS tunnel ID; for example
        /// task 7 with Other gives TunnelID(7, SSH, MTS). The task ID stored here later names the
        /// private key file.
        /// </summary>
        public SharpSSHTunnel(int remoteControlTaskID, RemoteControlType remoteControlType, SSHTunnelInfo tunnelInfo)
        {
            switch (remoteControlType)
            {
                case RemoteControlType.RemoteDesktop:
                    this.tunnelID = new TunnelID(remoteControlTaskID, TunnelID.TunnelType.SSH, TunnelID.RemoteControlType.RemoteDesktop);
                    break;
                default:
                    this.tunnelID = new TunnelID(remoteControlTaskID, TunnelID.TunnelType.SSH, TunnelID.RemoteControlType.MTS);
                    break;
            }
            this.tunnelInfo = tunnelInfo;
            this.remoteControlType = remoteControlType;
        }

        #region ISSHTunnel Members


        public RemoteControlType RemoteControlType
        {
            get
            {
                return this.remoteControlType;
            }
        }

        public event TunnelDisconnectedEventHandler TunnelDisconnected;

        /// <summary>
        /// Entry point with no log writer. Any exception that escapes the two-argument overload is
        /// logged and rethrown as SSHConnectException, with the original kept as the inner
        /// exception.
        /// </summary>
        public TunnelConnectionResult Connect(AuthenticationMode authenticationMode)
        {
            try
            {
                return Connect(authenticationMode, null);
            }
            catch (Exception exc)
            {
                this.logger.Error(exc);
                throw new SSHConnectException(exc.Message, exc);
            }
        }

        /// <summary>
        /// Each progress step is echoed to logMessages when it is not null, so a caller can capture
        /// a transcript of the attempt.
        /// </summary>
        public TunnelConnectionResult Connect(AuthenticationMode authenticationMode, StringWriter logMessages)
        {
            this.logger.Info("Connect - begin");

            if (logMessages != null) { logMessages.WriteLine("Connect - begin"); }

            // result feeds only the closing log line; callers receive tunnelConnectionResult,
            // which starts as Success and only the catch blocks below change.
            bool result=false;

            TunnelConnectionResult tunnelConnectionResult = TunnelConnectionResult.Success;

            try
            {
            // The inner try maps connection failures to result codes. The outer try catches
            // anything thrown while the inner catch handles them, and its finally runs on every
            // exit.
            try
            {
                ConnectionInfo connectionInfo;

                // Connection configuration
                if (authenticationMode == AuthenticationMode.Key)
                {
                    // Without key text, the key is loaded from a file named after the task ID; for
                    // example task 42 reads PrivateKey.42 inside PrivateKeyDirectory.
                    if (tunnelInfo.OpenSSHStylePrivateKey == null)
                    {
                        string privKeyFilename = String.Format("PrivateKey.{0}", TunnelID.RemoteControlTaskID);
                        string privKeyFile = Path.Combine(this.tunnelInfo.PrivateKeyDirectory, privKeyFilename);
                        logger.DebugFormat("Using SSH username {0} and private key {1}", this.tunnelInfo.SSHUsername, privKeyFile);
                        if (logMessages != null) { logMessages.WriteLine("Using SSH username {0} and private key {1}", this.tunnelInfo.SSHUsername, privKeyFile); }
                        connectionInfo = new ConnectionInfo(
                            this.tunnelInfo.ServerHost,
                            this.tunnelInfo.SSHUsername,
                            new PrivateKeyAuthenticationMethod(
                            this.tunnelInfo.SSHUsername,
                            new PrivateKeyFile[] {new PrivateKeyFile(privKeyFile)})
                        );
                    }
                    else
                    {
                        // The key text is turned into bytes with the system default encoding and
                        // read from memory, so no key file is needed.
                        byte[] inputKey = System.Text.Encoding.Default.GetBytes(this.tunnelInfo.OpenSSHStylePrivateKey);
                        logger.Debug("Using the supplied private key");
                        connectionInfo = new ConnectionInfo(
                            this.tunnelInfo.ServerHost,
                            this.tunnelInfo.SSHUsername,
                            new PrivateKeyAuthenticationMethod(
                            this.tunnelInfo.SSHUsername,
                            new PrivateKeyFile[] { new PrivateKeyFile(new MemoryStream(inputKey)) })
                        );
                    }

                }
                else
                {
                    // Password mode authenticates with SSHUsername and SSHPassword alone.
                    connectionInfo = new ConnectionInfo(
                            this.tunnelInfo.ServerHost,
                            this.tunnelInfo.SSHUsername,
                            new PasswordAuthenticationMethod(this.tunnelInfo.SSHUsername, this.tunnelInfo.SSHPassword));
                }

                // Connect Session
                this.session = new SshClient(connectionInfo);
                // The handler is subscribed before Connect so the host key is checked during the
                // handshake. When CheckHostKey leaves CanTrust false, SSH.NET aborts the
                // connection with an exception, which the catch below reports as UnknownFailure.
                this.session.HostKeyReceived += (sender, e) => CheckHostKey(this.tunnelInfo.ServerHost, e);

                logger.Debug("Connect(): Initiating connection");
                if (logMessages != null) { logMessages.WriteLine("Connect(): Initiating connection"); }

                // Throws on network, handshake or authentication failure, and authentication
                // failures arrive as SshAuthenticationException.
                session.Connect();

                // Port setting
                logger.Debug("Connect(): Attempting to forward ports");
                if (logMessages != null) { logMessages.WriteLine("Connect(): Attempting to forward ports"); }
                // This is a remote forward: the server listens on its own loopback at ServerPort
                // and sends each connection back through the tunnel to TargetHost:TargetPort as
                // reached from this machine. TargetHost must be an IP literal, because
                // IPAddress.Parse throws FormatException on a host name, and a negative port makes
                // Convert.ToUInt32 throw; both end as UnknownFailure.
                var sshForwardPort = new ForwardedPortRemote(
                    IPAddress.Loopback, Convert.ToUInt32(this.tunnelInfo.ServerPort),
                    IPAddress.Parse(this.tunnelInfo.TargetHost), Convert.ToUInt32(this.tunnelInfo.TargetPort));
                // The port is attached to the session before Start, which sends the forwarding
                // request over that session.
                session.AddForwardedPort(sshForwardPort);
                sshForwardPort.Start();

                logger.Debug("Connect(): Forward ports successful");
                if (logMessages != null) { logMessages.WriteLine("Connect(): Forward ports successful"); }

                // Check if tunnel is up
                if (session.IsConnected && sshForwardPort.IsStarted)
                {
                    logger.Debug("Connect(): Tunnel is up");
                    if (logMessages != null) { logMessages.WriteLine("Connect(): Tunnel is up"); }
                    result = true;
                }
                else
                {
                    logger.Debug("Connect(): Tunnel is was not successfully connected.");
                    if (logMessages != null) { logMessages.WriteLine("Connect(): Tunnel is was not successfully connected."); }
                }

            }
            catch (Exception exc)
            {
                this.logger.Warn("Exception caught trying to connect SSH tunnel.", exc);
                if (logMessages != null) { logMessages.WriteLine("Exception caught trying to connect SSH tunnel:"); }
                if (logMessages != null) { logMessages.WriteLine(exc.Message); }
                if (logMessages != null) { logMessages.WriteLine(exc.StackTrace); }

                result = false;

                // For example, a rejected password or key gives AuthenticationFailure, and a
                // message starting with "Port forwarding" in any letter case gives
                // PortForwardingError. A malformed TargetHost or an untrusted host key gives
                // UnknownFailure.
                if (exc is SshAuthenticationException)
                {
                    tunnelConnectionResult = TunnelConnectionResult.AuthenticationFailure;
                }
                else if (exc.Message.StartsWith("Port forwarding", StringComparison.OrdinalIgnoreCase))
                {
                    tunnelConnectionResult = TunnelConnectionResult.PortForwardingError;
                }
                else
                {
                    tunnelConnectionResult = TunnelConnectionResult.UnknownFailure;
                }

            }

            return tunnelConnectionResult;
            }
            catch (Exception e)
            {
                // Reached only when the inner catch block itself throws, such as from a failing
                // logMessages writer; the outcome is then UnknownFailure.
                if (this.logger.IsErrorEnabled)
                {
                    logger.Error("Exception caught:", e);
                }
                if (logMessages != null) { logMessages.WriteLine("Exception caught:", e); }
                tunnelConnectionResult = TunnelConnectionResult.UnknownFailure;
                return tunnelConnectionResult;
            }
            finally
            {
                // Runs on every return, so after a disconnect LastUpdated shows when the latest
                // attempt ended, whether it succeeded or not.
                this.lastUpdated = DateTime.Now;
                this.logger.InfoFormat("Connect - end - returning {0}", result);
                if (logMessages != null) { logMessages.WriteLine("Connect - end - returning {0}", result); }
            }
        }

        /// <summary>
        /// Ends the session if it is still connected, then raises TunnelDisconnected with this
        /// tunnel even when there is no session. Any exception, including one from a subscriber, is
        /// logged and not passed on to the caller of Disconnect.
        /// </summary>
        private void OnSessionDisconnected()
        {
            try
            {
                this.logger.Info("OnSessionDisconnected - begin");

                if (this.session != null)
                {
                    if (this.session.IsConnected)
                    {
                        this.session.Disconnect();
                    }
                    this.logger.InfoFormat("isConnected = {0}", this.session.IsConnected);
                }
                if (this.TunnelDisconnected != null)
                {
                    this.TunnelDisconnected(this);
                }
            }
            catch (Exception e)
            {
                if (this.logger != null) { this.logger.Error("Exception caught disconnecting: ", e); }
            }
            finally
            {
                this.logger.Info("OnSessionDisconnected - end");
            }
        }

        public void Disconnect()
        {
            this.OnSessionDisconnected();
        }

        /// <summary>
        /// Static, so every tunnel in this process takes its turn reading and appending
        /// known_hosts; it does not coordinate separate processes.
        /// </summary>
        private static readonly object knownHostsLock = new object();

        /// <summary>
        /// Trusts the key that <paramref name="host"/> presents only if it is the one recorded for that host in the
        /// known_hosts file beside the program (OpenSSH's format). The key of a host seen for the first time is recorded.
        /// </summary>
        internal static void CheckHostKey(string host, HostKeyEventArgs e)
        {
            string knownHostsFile = Path.Combine(AppContext.BaseDirectory, "known_hosts");
            // Keys are compared as Base64 text, the same form that is written to the file.
            string hostKey = Convert.ToBase64String(e.HostKey);
            lock (knownHostsLock)
            {
                bool hostIsKnown = false;
                // Starts as untrusted, so only a matching line or a first sighting of the host can
                // grant trust.
                e.CanTrust = false;
                if (File.Exists(knownHostsFile))
                {
                    foreach (string line in File.ReadAllLines(knownHostsFile))
                    {
                        // A line is expected to hold host, key type and Base64 key separated by
                        // single spaces. Lines with fewer than three fields or a different host
                        // are ignored, and the host must match exactly, letter case included.
                        string[] fields = line.Split(' ');
                        if (fields.Length > 2 && fields[0] == host)
                        {
                            hostIsKnown = true;
                            // The key type field is not compared. If the host has several lines,
                            // one matching key is enough, while a host whose recorded keys all
                            // differ stays untrusted.
                            e.CanTrust |= fields[2] == hostKey;
                        }
                    }
                }
                // For example, a first connection to srv1 appends "srv1 ssh-rsa <Base64 key>" and
                // trusts that key; a later, different key for srv1 is rejected and the file is
                // left unchanged.
                if (!hostIsKnown)
                {
                    File.AppendAllText(knownHostsFile, String.Format("{0} {1} {2}{3}", host, e.HostKeyName, hostKey, Environment.NewLine));
                    e.CanTrust = true;
                }
            }
        }

        public void Close()
        {

        }

        #endregion

        #endregion
    }

    /// <summary>
    /// The one-argument Connect throws this around whatever failure escaped, keeping that failure
    /// as the inner exception.
    /// </summary>
    [Serializable()]
    public class SSHConnectException : System.Exception
    {
        public SSHConnectException() : base() { }
        public SSHConnectException(string message) : base(message) { }
        public SSHConnectException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Answers every yes/no, password and passphrase prompt with true, keeps a settable password
    /// that starts empty, and returns null for the passphrase and keyboard-interactive answers.
    /// </summary>
    class NCUserInfo
    {
        public bool promptYesNo(string str)
        {
            return true;
        }
        public bool promptPassword(string str)
        {
            return true;
        }
        public bool promptPassphrase(string str)
        {
            return true;
        }
        public void showMessage(string str)
        {
        }
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public string getPassword() { return password; }
        public string getPassphrase() { return null; }

        public string[] promptKeyboardInteractive(string arg0, string arg1, string arg2, string[] arg3, bool[] arg4)
        {
            return null;
        }

        private string password = "";
    }

    namespace Test
    {
        using System;

        using Renci.SshNet;
        using Renci.SshNet.Common;

        using System.Net;

        class TestSSHTunnel
        {
            /// <summary>
            /// Interactive loop. Each Enter connects with host, user and password taken from args 0
            /// to 2 or from built-in defaults, using the shared host key check, and forwards server
            /// port 5000 to local port 3389; it then waits for Enter to disconnect. Exceptions are
            /// printed and the loop starts over.
            /// </summary>
            static void Main(string[] args)
            {
                string host = "[machine with ssh server]";
                string user = "[username]";
                while (true)
                {

                    Console.WriteLine("===Enter to connect===");
                    Console.ReadLine();
                    try
                    {
                        if (args.Length > 0)
                        {
                            host = args[0];
                        }

                        if (args.Length > 1)
                        {
                            user = args[1];
                        }

                        Console.WriteLine("Using host " + host);
                        Console.WriteLine("Using username " + user);

                        // Only its Password property is used here, as the password passed to
                        // PasswordAuthenticationMethod.
                        var usrInfo = new JRCCUserInfo();
                        if (args.Length > 2)
                        {
                            usrInfo.Password = args[2];
                        }
                        else
                        {
                            usrInfo.Password = "[password]";
                        }

                        Console.WriteLine("Using password " + usrInfo.Password);

                        ConnectionInfo connectionInfo = new ConnectionInfo(
                            host,
                            user,
                            new PasswordAuthenticationMethod(user, usrInfo.Password)
                            );
                        var sshSession = new SshClient(connectionInfo);
                        // Uses the same check as the tunnel, and so the same known_hosts file
                        // beside this program.
                        sshSession.HostKeyReceived += (sender, e) => SharpSSHTunnel.CheckHostKey(host, e);


                        sshSession.Connect();
                        Console.WriteLine("Connected");

                        // The server listens on port 5000 and relays each connection to
                        // localhost:3389 on this machine.
                        var fPortRemote = new ForwardedPortRemote(5000, "localhost", 3389);
                        sshSession.AddForwardedPort(fPortRemote);
                        fPortRemote.Start();

                        if (fPortRemote.IsStarted)
                        {
                            Console.WriteLine("tunnel is up!");
                        }

                        Console.WriteLine("===enter to disconnect===");
                        Console.ReadLine();
                        // Calls Disconnect ten times, printing each count, and then reports
                        // whether the forwarded port has stopped.
                        for (int i = 0; i < 10; i++)
                        {
                            Console.WriteLine(i);
                            sshSession.Disconnect();
                        }

                        if (!fPortRemote.IsStarted)
                        {
                            Console.WriteLine("tunnel is down");
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("exception: " + e);
                    }
                }
            }

            /// <summary>
            /// Same shape as NCUserInfo: prompts answer true, the password starts empty, and the
            /// passphrase and keyboard-interactive answers are null.
            /// </summary>
            public class JRCCUserInfo
            {
                public bool promptYesNo(string str)
                {
                    return true;
                }
                public bool promptPassword(string str)
                {
                    return true;
                }
                public bool promptPassphrase(string str)
                {
                    return true;
                }
                public void showMessage(string str)
                {
                }
                public string Password
                {
                    get { return password; }
                    set { password = value; }
                }
                private string password = "";

                public string getPassword() { return password; }
                public string getPassphrase() { return null; }

                public string[] promptKeyboardInteractive(string arg0, string arg1, string arg2, string[] arg3, bool[] arg4)
                {
                    return null;
                }
            }
        }
    }
}

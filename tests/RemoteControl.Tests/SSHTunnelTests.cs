using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using dradaria.agent.module.tunnel_common;
using Xunit;

namespace RemoteControl.Tests
{
    /// <summary>
    /// Runs against the local OpenSSH server that tests/sshd.sh starts
    /// </summary>
    public class SSHTunnelTests
    {
        private const string KeyDirectory = "/var/lib/remotecontrol-sshd";
        private const string User = "rctest";
        private const string Password = "rctest-password";

        /// <summary>
        /// Builds a password login to the local server. Each caller replaces ServerPort or
        /// TargetPort, or clears the password, as its case needs.
        /// </summary>
        private static SSHTunnelInfo Info(int serverPort)
        {
            return new SSHTunnelInfo
            {
                ServerHost = "127.0.0.1",
                SSHUsername = User,
                SSHPassword = Password,
                ServerPort = serverPort,
                TargetHost = "127.0.0.1",
                TargetPort = 3389
            };
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port. The port is read back and released so
        /// the tunnel can listen on it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task PasswordTunnelForwardsServerPortToTarget()
        {
            // The target listener also takes an OS-chosen port, and TargetPort is pointed at it
            // below.
            var target = new TcpListener(IPAddress.Loopback, 0);
            target.Start();
            var info = Info(FreePort());
            info.TargetPort = ((IPEndPoint)target.LocalEndpoint).Port;
            var tunnel = new SharpSSHTunnel(1, RemoteControlType.RemoteDesktop, info);
            try
            {
                Assert.Equal(TunnelConnectionResult.Success, tunnel.Connect(AuthenticationMode.Password));
                // Runs the target side in the background: it accepts one connection, reads exactly
                // the five bytes of "hello" and sends them back. The client's read therefore
                // proves a full round trip through the tunnel.
                var echo = Task.Run(() =>
                {
                    using (var accepted = target.AcceptTcpClient())
                    {
                        var buffer = new byte[5];
                        accepted.GetStream().ReadExactly(buffer);
                        accepted.GetStream().Write(buffer);
                    }
                });
                // The client connects to ServerPort rather than to the target, so the echo can
                // only arrive if the tunnel forwards it.
                using (var client = new TcpClient("127.0.0.1", info.ServerPort))
                {
                    client.GetStream().Write(Encoding.ASCII.GetBytes("hello"));
                    var reply = new byte[5];
                    client.GetStream().ReadExactly(reply);
                    Assert.Equal("hello", Encoding.ASCII.GetString(reply));
                }
                // Awaiting the echo task brings any exception from the target side to the surface.
                await echo;
            }
            finally
            {
                // Runs even when an assertion fails, so the forwarded port and the target listener
                // are freed for later tests.
                tunnel.Disconnect();
                target.Stop();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void KeyTunnelConnects(bool suppliedKey)
        {
            // The same private key is tried two ways: as text in OpenSSHStylePrivateKey, or as a
            // file in PrivateKeyDirectory.
            var keyFile = Path.Combine(KeyDirectory, "id_ed25519");
            var info = Info(FreePort());
            // With the password cleared, the connection can only succeed through the key.
            info.SSHPassword = null;
            if (suppliedKey)
            {
                info.OpenSSHStylePrivateKey = File.ReadAllText(keyFile);
            }
            else
            {
                info.PrivateKeyDirectory = Directory.CreateTempSubdirectory().FullName;
                // The file name carries 7, the same number that is passed as the task ID below.
                File.Copy(keyFile, Path.Combine(info.PrivateKeyDirectory, "PrivateKey.7"));
            }
            var tunnel = new SharpSSHTunnel(7, RemoteControlType.Other, info);

            Assert.Equal(TunnelConnectionResult.Success, tunnel.Connect(AuthenticationMode.Key));
            tunnel.Disconnect();
        }

        [Fact]
        public void ConnectReportsWhyItFails()
        {
            // A wrong password must map to AuthenticationFailure rather than to a generic failure.
            var wrongPassword = Info(FreePort());
            wrongPassword.SSHPassword = "wrong";
            Assert.Equal(TunnelConnectionResult.AuthenticationFailure,
                new SharpSSHTunnel(2, RemoteControlType.Other, wrongPassword).Connect(AuthenticationMode.Password));

            // A listener already holds the port the tunnel should listen on, so the test expects
            // PortForwardingError. Disconnect still runs before that listener is freed.
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            var tunnel = new SharpSSHTunnel(3, RemoteControlType.Other, Info(((IPEndPoint)taken.LocalEndpoint).Port));
            Assert.Equal(TunnelConnectionResult.PortForwardingError, tunnel.Connect(AuthenticationMode.Password));
            tunnel.Disconnect();
            taken.Stop();

            // An empty key folder in Key mode leaves nothing to authenticate with, even though the
            // password is still set. The result must be UnknownFailure.
            var missingKey = Info(FreePort());
            missingKey.PrivateKeyDirectory = Directory.CreateTempSubdirectory().FullName;
            Assert.Equal(TunnelConnectionResult.UnknownFailure,
                new SharpSSHTunnel(4, RemoteControlType.Other, missingKey).Connect(AuthenticationMode.Key));

            var knownHosts = Path.Combine(AppContext.BaseDirectory, "known_hosts");
            var recorded = File.ReadAllText(knownHosts);
            File.WriteAllText(knownHosts, "127.0.0.1 " + File.ReadAllText(Path.Combine(KeyDirectory, "id_ed25519.pub")));
            try
            {
                Assert.Equal(TunnelConnectionResult.UnknownFailure,
                    new SharpSSHTunnel(6, RemoteControlType.Other, Info(FreePort())).Connect(AuthenticationMode.Password));
            }
            finally
            {
                File.WriteAllText(knownHosts, recorded);
            }
        }

        [Fact]
        public void DisconnectRaisesTunnelDisconnected()
        {
            // The handler stores the tunnel it receives. After Disconnect, that must be this same
            // instance, and isStopped must hold.
            var tunnel = new SharpSSHTunnel(5, RemoteControlType.Other, Info(FreePort()));
            ISSHTunnel disconnected = null;
            tunnel.TunnelDisconnected += t => disconnected = t;
            Assert.Equal(TunnelConnectionResult.Success, tunnel.Connect(AuthenticationMode.Password));
            Assert.True(tunnel.isStarted());

            tunnel.Disconnect();

            Assert.Same(tunnel, disconnected);
            Assert.True(tunnel.isStopped());
        }

        [Fact]
        public async Task TesterOpensAndClosesTunnel()
        {
            // The test listens on 3389 because the tester is expected to forward traffic to that
            // port. TcpListener.Create listens on any address.
            var target = TcpListener.Create(3389);
            target.Start();
            var start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // The built RemoteControl.dll is given host, user and password as arguments, then
            // waits for Enter lines on standard input.
            foreach (var argument in new[] { "RemoteControl.dll", "127.0.0.1", User, Password })
            {
                start.ArgumentList.Add(argument);
            }
            var tester = Process.Start(start);
            try
            {
                // Each Enter advances the tester, the first one to connect and the second to
                // disconnect. Its printed lines confirm each step.
                await WaitFor(tester, "===Enter to connect===");
                tester.StandardInput.WriteLine();
                await WaitFor(tester, "tunnel is up!");
                // Accepting starts before connecting to local port 5000, so the forwarded
                // connection to 3389 is caught. The 30-second wait fails the test if it never
                // arrives.
                var accepted = target.AcceptTcpClientAsync();
                using (new TcpClient("127.0.0.1", 5000))
                {
                    (await accepted.WaitAsync(TimeSpan.FromSeconds(30))).Dispose();
                }
                tester.StandardInput.WriteLine();
                await WaitFor(tester, "tunnel is down");
            }
            finally
            {
                // Killing the child keeps it from outliving a failed test.
                tester.Kill();
                target.Stop();
            }
        }

        /// <summary>
        /// Reads lines until one equals expected. A null line means the output ended first, which
        /// fails the assertion, and a read that takes longer than 30 seconds throws.
        /// </summary>
        private static async Task WaitFor(Process process, string expected)
        {
            string line;
            while ((line = await process.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(30))) != expected)
            {
                Assert.NotNull(line);
            }
        }
    }
}

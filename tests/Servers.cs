/*
 * Starts a Python script that hosts FTP, FTPS and SFTP servers on three loopback ports picked at
 * construction, and shares that one process across the xUnit "servers" collection. Settings builds
 * connection settings aimed at the matching port, and Recorder subscribes to a tester's events so
 * tests can inspect its messages and completion results afterward.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TransferEngine.FileManager.Settings;
using Xunit;

namespace FtpConnectionTester.Tests
{
    /// <summary>
    /// The FTP, FTPS and SFTP servers of servers.py, on free loopback ports.
    /// </summary>
    public sealed class Servers : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor, so all three ports exist when they are
        /// passed to the script.
        /// </summary>
        private readonly int ftpPort = FreePort();
        private readonly int ftpsPort = FreePort();
        private readonly int sftpPort = FreePort();
        private readonly Process process;

        public Servers()
        {
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format("servers.py {0} {1} {2}", ftpPort, ftpsPort, sftpPort))
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Blocks until the script writes its first line, so no test runs before the servers
            // report readiness.
            Assert.Equal("ready", process.StandardOutput.ReadLine());
        }

        public FtpConnectionSettings Settings(TransferProtocol protocol, string password = "secret")
        {
            // Any protocol other than Ftp or Ftps gets the SFTP port and the "sftptest" user.
            return new FtpConnectionSettings
            {
                Protocol = protocol,
                Host = "127.0.0.1",
                Port = protocol == TransferProtocol.Ftp ? ftpPort : protocol == TransferProtocol.Ftps ? ftpsPort : sftpPort,
                UserName = protocol == TransferProtocol.Sftp ? "sftptest" : "user",
                Password = password,
                Mode = FtpMode.Passive
            };
        }

        public static int FreePort()
        {
            // Port 0 makes the operating system assign an unused port, which is read back and then
            // released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Closing standard input is the only signal sent before waiting up to ten seconds; the
            // process is not killed afterward.
            process.StandardInput.Close();
            process.WaitForExit(10000);
        }
    }

    /// <summary>
    /// One Servers instance is created for every test class in this collection and disposed after
    /// all of them finish.
    /// </summary>
    [CollectionDefinition("servers")]
    public class ServersCollection : ICollectionFixture<Servers>
    {
    }

    /// <summary>
    /// Records what a tester reports.
    /// </summary>
    internal sealed class Recorder
    {
        public readonly List<MessageArrivedEventArgs> Messages = new List<MessageArrivedEventArgs>();
        public readonly List<bool> Completions = new List<bool>();

        public Recorder(IFtpConnectionTester tester)
        {
            tester.MessageArrived += (sender, e) => Messages.Add(e);
            tester.TestConnectionCompleted += (sender, e) => Completions.Add(e.IsConnectionSuccessful);
        }

        public List<string> Of(MessageType type)
        {
            // Keeps arrival order, so tests can compare message sequences.
            return Messages.Where(message => message.MessageType == type).Select(message => message.Message).ToList();
        }
    }
}

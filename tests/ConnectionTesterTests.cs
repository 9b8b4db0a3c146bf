using System;
using System.Linq;
using TransferEngine.FileManager.Settings;
using Xunit;

namespace FtpConnectionTester.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the single Servers instance and never run at the same
    /// time, so the process-wide proxy variables changed below cannot reach another test of this
    /// collection while it runs.
    /// </summary>
    [Collection("servers")]
    public class ConnectionTesterTests
    {
        private readonly Servers servers;

        public ConnectionTesterTests(Servers servers)
        {
            this.servers = servers;
        }

        [Fact]
        public void Ftp_GoodLogin_ReturnsTheSettingsAndShowsOnlyTheChosenCommandsAndReplies()
        {
            FtpConnectionSettings settings = servers.Settings(TransferProtocol.Ftp);
            using (IFtpConnectionTester tester = FtpConnectionTesterFactory.Instance.CreateFtpConnectionTester(settings))
            {
                var recorder = new Recorder(tester);

                Assert.Same(settings, tester.TestConnection());
                Assert.Equal(new[] { true }, recorder.Completions);
                // The status messages are compared in order, so the tester must raise exactly
                // these five in this sequence.
                Assert.Equal(new[] { "Proxy: none", "Protocol: FTP", "Authorizing", "Reading the directory listing", "Mode: passive" }, recorder.Of(MessageType.Status));
                Assert.Equal(new[] { "Authorization succeeded", "The connection works" }, recorder.Of(MessageType.Success));
                var shown = recorder.Of(MessageType.Information);
                Assert.Contains("USER ***", shown);
                Assert.Contains("PASV", shown);
                Assert.Contains(shown, message => message.StartsWith("230 "));
                // The file manager raises an event for every command and reply it logs, so the
                // tester itself must leave these out.
                Assert.DoesNotContain(shown, message => message.StartsWith("SYST") || message.StartsWith("215 ") || message.StartsWith("FEAT"));
            }
        }

        /// <summary>
        /// For SFTP the prefix is matched against the identification lines that the file manager
        /// reports as its command and reply.
        /// </summary>
        [Theory]
        [InlineData(TransferProtocol.Ftps, "AUTH TLS")]
        [InlineData(TransferProtocol.Sftp, "SSH-2.0-OpenSSH")]
        public void SecureProtocols_GoodLogin_ReturnTheSettings(TransferProtocol protocol, string shownCommandOrReply)
        {
            FtpConnectionSettings settings = servers.Settings(protocol);
            using (IFtpConnectionTester tester = FtpConnectionTesterFactory.Instance.CreateFtpConnectionTester(settings))
            {
                var recorder = new Recorder(tester);

                Assert.Same(settings, tester.TestConnection());
                Assert.Equal(new[] { true }, recorder.Completions);
                Assert.Contains(recorder.Of(MessageType.Information), message => message.StartsWith(shownCommandOrReply));
            }
        }

        [Fact]
        public void WrongPassword_SwitchesTheModeOnceThenFails()
        {
            // A wrong password fails in both modes, so "Authorization failed" appears twice.
            FtpConnectionSettings settings = servers.Settings(TransferProtocol.Ftp, "wrong");
            using (IFtpConnectionTester tester = FtpConnectionTesterFactory.Instance.CreateFtpConnectionTester(settings))
            {
                var recorder = new Recorder(tester);

                Assert.Null(tester.TestConnection());
                Assert.Equal(new[] { false }, recorder.Completions);
                Assert.Equal(new[] { "Mode: passive", "Mode: active" }, recorder.Of(MessageType.Status).Where(message => message.StartsWith("Mode")));
                Assert.Equal(2, recorder.Of(MessageType.Error).Count(message => message == "Authorization failed"));
                // The tester changes the caller's settings object, so the mode it tried last stays
                // in it.
                Assert.Equal(FtpMode.Active, settings.Mode);
            }
        }

        [Fact]
        public void ClosedPort_TriesTheLocalSocksProxiesThenTheOtherSslType()
        {
            try
            {
                // Without a local proxy the first failure ends the test.
                Environment.SetEnvironmentVariable("all_proxy", null);
                Environment.SetEnvironmentVariable("ALL_PROXY", null);
                FtpConnectionSettings settings = servers.Settings(TransferProtocol.Ftps);
                // Nothing listens on a port that FreePort has released, so every connection
                // attempt is refused.
                settings.Port = Servers.FreePort();
                using (IFtpConnectionTester tester = FtpConnectionTesterFactory.Instance.CreateFtpConnectionTester(settings))
                {
                    var recorder = new Recorder(tester);
                    Assert.Null(tester.TestConnection());
                    Assert.Equal(new[] { false }, recorder.Completions);
                    Assert.Equal(new[] { "Proxy: none" }, recorder.Of(MessageType.Status).Where(message => message.StartsWith("Proxy")));
                }

                // With one, SOCKS4 and SOCKS5 through it at port 1080, then the same with the other SSL type.
                Environment.SetEnvironmentVariable("all_proxy", "socks5://127.0.0.1");
                settings = servers.Settings(TransferProtocol.Ftps);
                settings.Port = Servers.FreePort();
                using (IFtpConnectionTester tester = FtpConnectionTesterFactory.Instance.CreateFtpConnectionTester(settings))
                {
                    var recorder = new Recorder(tester);
                    Assert.Null(tester.TestConnection());
                    Assert.Equal(new[] { false }, recorder.Completions);
                    // Three proxy choices for each of two SSL types give these six attempts and
                    // the six errors below.
                    Assert.Equal(new[] { "Proxy: none", "Proxy: SOCKS4", "Proxy: SOCKS5", "Proxy: none", "Proxy: SOCKS4", "Proxy: SOCKS5" }, recorder.Of(MessageType.Status).Where(message => message.StartsWith("Proxy")));
                    Assert.Contains("Protocol: FTPS (SSL: explicit, port 990)", recorder.Of(MessageType.Status));
                    Assert.Equal(6, recorder.Of(MessageType.Error).Count(message => message == "Cannot connect to the server"));
                    // The settings start with SslType.Auto, the first enum member, so Explicit
                    // shows that the tester switched the SSL type and left it in the settings.
                    Assert.Equal(SslType.Explicit, settings.SslType);
                    Assert.Equal(1080, settings.ProxySetting.Port);
                }
            }
            finally
            {
                // Only all_proxy is set in this test, so clearing it keeps the proxy out of later
                // tests in the process.
                Environment.SetEnvironmentVariable("all_proxy", null);
            }
        }

        [Fact]
        public void CancelTestConnection_StopsTheTestWithTheCancelMessage()
        {
            FtpConnectionSettings settings = servers.Settings(TransferProtocol.Ftp);
            using (IFtpConnectionTester tester = FtpConnectionTesterFactory.Instance.CreateFtpConnectionTester(settings))
            {
                var recorder = new Recorder(tester);
                // This handler is added after the Recorder's, so "Authorizing" is recorded before
                // the cancel.
                tester.MessageArrived += (sender, e) =>
                {
                    if (e.Message == "Authorizing")
                        tester.CancelTestConnection();
                };

                Assert.Null(tester.TestConnection());
                Assert.Contains(Properties.Resources.GetTestCanceledMessage(), recorder.Of(MessageType.Error));
                // A canceled test raises no completion event.
                Assert.Empty(recorder.Completions);
                Assert.Empty(recorder.Of(MessageType.Success));
            }
        }
    }
}

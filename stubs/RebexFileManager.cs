// Stand-in for the maker's RebexFileManager library, which is built on Rebex (a paid licence key
// that is not to be used here): its file managers hand on to FluentFTP (FTP, FTPS) and SSH.NET (SFTP).
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using DSUtilities.Controls;
using FluentFTP;
using FluentFTP.Exceptions;
using FluentFTP.Proxy.SyncProxy;
using Renci.SshNet;
using Renci.SshNet.Common;
using TransferEngine.FileManager;
using TransferEngine.FileManager.Settings;

namespace RebexFileManager
{
    public class RebexFileManagerFactory
    {
        private static readonly RebexFileManagerFactory instance = new RebexFileManagerFactory();

        public static RebexFileManagerFactory Instance
        {
            get { return instance; }
        }

        public IFtpFileManager CreateFtpFileManager()
        {
            return new FtpFileManager(false);
        }

        public IFtpFileManager CreateFtpsFileManager()
        {
            return new FtpFileManager(true);
        }

        public IFtpFileManager CreateSftpFileManager()
        {
            return new SftpFileManager();
        }
    }

    /// <summary>
    /// Keeps the state that every file manager reports. A connection whose login is refused still counts
    /// as opened: the refusal is the error of the listing, as with a server that logs in on first use.
    /// </summary>
    public abstract class FileManagerBase : IFtpFileManager
    {
        private IFtpConnectionSettings lastSettings;

        public event EventHandler<CommandSentEventArgs> CommandSent;
        public event EventHandler<ResponseReadEventArgs> ResponseRead;

        public bool AutoReconnect { get; set; }
        public ConnectionStatus ConnectionStatus { get; private set; }
        public bool IsErrorOccurred { get; private set; }
        public bool IsBusy { get; private set; }

        /// <summary>The refused login of the last connection, if any.</summary>
        protected Exception LoginError { get; set; }

        public bool OpenConnection(IFtpConnectionSettings settings)
        {
            lastSettings = settings;
            LoginError = null;
            ConnectionStatus = ConnectionStatus.Connecting;
            bool connected = Run(() => Connect(settings));
            if (ConnectionStatus == ConnectionStatus.Connecting)
                ConnectionStatus = connected ? ConnectionStatus.Connected : ConnectionStatus.Disconnected;
            return ConnectionStatus == ConnectionStatus.Connected;
        }

        public string[] GetDirectoryListing()
        {
            if (AutoReconnect && ConnectionStatus != ConnectionStatus.Connected && lastSettings != null)
                OpenConnection(lastSettings);

            string[] names = null;
            Run(() =>
            {
                if (LoginError != null)
                    throw LoginError;
                names = List();
            });
            return names;
        }

        /// <summary>
        /// Closes the connection; one that is still being opened ends as canceled.
        /// </summary>
        public void CloseConnection()
        {
            ConnectionStatus = ConnectionStatus == ConnectionStatus.Connecting ? ConnectionStatus.Canceled : ConnectionStatus.Disconnected;
            Disconnect();
        }

        public void Dispose()
        {
            CloseConnection();
        }

        protected abstract void Connect(IFtpConnectionSettings settings);

        protected abstract string[] List();

        protected abstract void Disconnect();

        protected void OnCommandSent(string command)
        {
            var handler = CommandSent;
            if (handler != null)
                handler(this, new CommandSentEventArgs(command));
        }

        protected void OnResponseRead(string response)
        {
            var handler = ResponseRead;
            if (handler != null)
                handler(this, new ResponseReadEventArgs(response));
        }

        private bool Run(Action action)
        {
            IsBusy = true;
            IsErrorOccurred = false;
            try
            {
                action();
            }
            catch (Exception)
            {
                IsErrorOccurred = true;
            }
            finally
            {
                IsBusy = false;
            }
            return !IsErrorOccurred;
        }
    }

    /// <summary>
    /// FTP and FTPS through FluentFTP; its log carries each command and reply.
    /// </summary>
    public sealed class FtpFileManager : FileManagerBase
    {
        private const string CommandPrefix = "Command:  ";
        private const string ResponsePrefix = "Response: ";
        private static readonly Regex ElapsedTime = new Regex(@" \[[\d.]+[a-z]+\]$"); // FluentFTP appends the time a reply took
        private readonly bool isSecure;
        private FtpClient client;

        public FtpFileManager(bool isSecure)
        {
            this.isSecure = isSecure;
        }

        protected override void Connect(IFtpConnectionSettings settings)
        {
            var credentials = new NetworkCredential(settings.UserName, settings.Password);
            FtpProxySetting proxy = settings.ProxySetting;
            if (proxy == null || proxy.ProxyProtocol == ProxyProtocol.None)
                client = new FtpClient(settings.Host, credentials, settings.Port);
            else
            {
                var profile = new FtpProxyProfile { ProxyHost = proxy.Host, ProxyPort = proxy.Port, FtpHost = settings.Host, FtpPort = settings.Port, FtpCredentials = credentials };
                client = proxy.ProxyProtocol == ProxyProtocol.Socks4 ? (FtpClient)new FtpClientSocks4Proxy(profile) : new FtpClientSocks5Proxy(profile);
            }

            client.Config.DataConnectionType = settings.Mode == FtpMode.Active ? FtpDataConnectionType.PORT : FtpDataConnectionType.PASV;
            client.Config.EncryptionMode = !isSecure ? FtpEncryptionMode.None : settings.SslType == SslType.Explicit ? FtpEncryptionMode.Explicit : FtpEncryptionMode.Auto;
            client.Config.ValidateAnyCertificate = true;
            client.Config.SelfConnectMode = FtpSelfConnectMode.Never;
            client.LegacyLogger = (level, entry) =>
            {
                foreach (string line in entry.Split('\n')) // one entry holds every line of a reply
                {
                    if (line.StartsWith(CommandPrefix, StringComparison.Ordinal))
                        OnCommandSent(line.Substring(CommandPrefix.Length));
                    else if (line.StartsWith(ResponsePrefix, StringComparison.Ordinal))
                        OnResponseRead(ElapsedTime.Replace(line.Substring(ResponsePrefix.Length), string.Empty));
                }
            };

            try
            {
                client.Connect();
            }
            catch (FtpAuthenticationException e)
            {
                LoginError = e;
            }
        }

        protected override string[] List()
        {
            return client.GetNameListing();
        }

        protected override void Disconnect()
        {
            if (client != null)
                client.Dispose();
        }
    }

    /// <summary>
    /// SFTP through SSH.NET; the identification lines of both sides are its command and reply.
    /// </summary>
    public sealed class SftpFileManager : FileManagerBase
    {
        private SftpClient client;

        protected override void Connect(IFtpConnectionSettings settings)
        {
            FtpProxySetting proxy = settings.ProxySetting;
            ProxyTypes proxyType = proxy == null ? ProxyTypes.None : proxy.ProxyProtocol == ProxyProtocol.Socks4 ? ProxyTypes.Socks4 : proxy.ProxyProtocol == ProxyProtocol.Socks5 ? ProxyTypes.Socks5 : ProxyTypes.None;
            var info = new ConnectionInfo(settings.Host, settings.Port, settings.UserName, proxyType, proxy == null ? null : proxy.Host, proxy == null ? 0 : proxy.Port, null, null, new PasswordAuthenticationMethod(settings.UserName, settings.Password));
            client = new SftpClient(info);
            try
            {
                client.Connect();
            }
            catch (SshAuthenticationException e)
            {
                LoginError = e;
            }
            finally
            {
                if (info.ServerVersion != null)
                {
                    OnCommandSent(info.ClientVersion);
                    OnResponseRead(info.ServerVersion);
                }
            }
        }

        protected override string[] List()
        {
            return client.ListDirectory(".").Select(file => file.Name).ToArray();
        }

        protected override void Disconnect()
        {
            if (client != null)
                client.Dispose();
        }
    }
}

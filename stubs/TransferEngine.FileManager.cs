// Stand-in for the maker's TransferEngine library (no registry serves it): the file manager
// contract and the connection settings that the FTP connection tester uses.
using System;
using DSUtilities.Controls;

namespace TransferEngine.FileManager
{
    /// <summary>
    /// A connection to an FTP, FTPS or SFTP server.
    /// </summary>
    public interface IFtpFileManager : IDisposable
    {
        event EventHandler<CommandSentEventArgs> CommandSent;
        event EventHandler<ResponseReadEventArgs> ResponseRead;
        bool AutoReconnect { get; set; }
        ConnectionStatus ConnectionStatus { get; }
        bool IsErrorOccurred { get; }
        bool IsBusy { get; }
        bool OpenConnection(Settings.IFtpConnectionSettings settings);
        string[] GetDirectoryListing();
        void CloseConnection();
    }

    public enum ConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected,
        Canceled
    }

    public class CommandSentEventArgs : EventArgs
    {
        public CommandSentEventArgs(string command)
        {
            Command = command;
        }

        public string Command { get; private set; }
    }

    public class ResponseReadEventArgs : EventArgs
    {
        public ResponseReadEventArgs(string response)
        {
            Response = response;
        }

        public string Response { get; private set; }
    }
}

namespace TransferEngine.FileManager.Settings
{
    public enum TransferProtocol
    {
        Ftp,
        Ftps,
        Sftp
    }

    public enum FtpMode
    {
        Active,
        Passive
    }

    public enum SslType
    {
        Auto,
        Explicit
    }

    public interface IFtpConnectionSettings
    {
        TransferProtocol Protocol { get; }
        string Host { get; }
        string UserName { get; }
        string Password { get; }
        int Port { get; set; }
        FtpMode Mode { get; set; }
        SslType SslType { get; set; }
        FtpProxySetting ProxySetting { get; set; }
    }

    /// <summary>
    /// The connection settings that callers hand in.
    /// </summary>
    public class FtpConnectionSettings : IFtpConnectionSettings
    {
        public TransferProtocol Protocol { get; set; }
        public string Host { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }
        public FtpMode Mode { get; set; }
        public SslType SslType { get; set; }
        public FtpProxySetting ProxySetting { get; set; }
    }

    public class FtpProxySetting
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public ProxyProtocol ProxyProtocol { get; set; }
    }
}

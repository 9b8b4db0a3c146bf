// The host's part: settings from the command line, the test dialog, and what worked printed.
//   Example.exe ftp|ftps|sftp://user:password@host[:port] [active|passive]
using System;
using System.Windows.Forms;
using FtpConnectionTester;
using TransferEngine.FileManager.Settings;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: Example.exe ftp|ftps|sftp://user:password@host[:port] [active|passive]");
            return 2;
        }

        var uri = new Uri(args[0]);
        string[] user = uri.UserInfo.Split(new[] { ':' }, 2);
        var settings = new FtpConnectionSettings
        {
            Protocol = (TransferProtocol)Enum.Parse(typeof(TransferProtocol), uri.Scheme, true),
            Host = uri.Host,
            Port = uri.Port > 0 ? uri.Port : uri.Scheme == "sftp" ? 22 : 21,
            UserName = Uri.UnescapeDataString(user[0]),
            Password = user.Length > 1 ? Uri.UnescapeDataString(user[1]) : string.Empty,
            Mode = args.Length > 1 && args[1] == "active" ? FtpMode.Active : FtpMode.Passive
        };

        Application.EnableVisualStyles();
        using (FtpTestConnectionForm form = FtpConnectionTesterFactory.Instance.CreateFtpTestConnectionForm(settings, null))
        {
            form.ShowDialog();
            Console.WriteLine("IsConnectionSuccessful: {0}", form.IsConnectionSuccessful);
            IFtpConnectionSettings worked = form.NewConnectionSettings;
            if (worked != null)
                Console.WriteLine("Settings: {0}://{1}:{2}, mode {3}, SSL type {4}, proxy {5}", worked.Protocol, worked.Host, worked.Port, worked.Mode, worked.SslType,
                    worked.ProxySetting == null ? "none" : worked.ProxySetting.ProxyProtocol + " " + worked.ProxySetting.Host + ":" + worked.ProxySetting.Port);
            return form.IsConnectionSuccessful ? 0 : 1;
        }
    }
}

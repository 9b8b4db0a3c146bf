namespace FtpConnectionTester
{
    public sealed partial class FtpTestConnectionForm
    {
        private const string TxtTestConnectionThreadName = "TestConnection";
        private const string ListViewThemeName = "explorer";
    }
}

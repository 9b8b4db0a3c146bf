using System.Collections.Generic;

namespace Resources2
{
    /// <summary>
    /// The fixed strings of the connection tester, keyed by their offsets: the words and prefixes that mark
    /// an FTP command or reply worth showing, the FTPS status format and the keys of the localized texts.
    /// </summary>
    internal static class LogFilterStrings
    {
        private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
        {
            // A command or reply that contains one of these words is shown.
            { 342, "220" },
            { 352, "230" },
            { 362, "331" },
            { 372, "530" },
            { 382, "227" },
            { 392, "PASV" },
            { 402, "PORT" },
            { 412, "AUTH" },
            // So is one that starts with one of these prefixes.
            { 422, "USER" },
            { 434, "PASS" },
            { 446, "SSH-" },
            // The FTPS status: protocol, SSL type, port label, port.
            { 458, "{0} ({1}, {2} {3})" },
            // The keys of Resources2.LocalizedStrings.
            { 490, "Close" },
            { 504, "StatusFtp" },
            { 560, "StatusFtps" },
            { 618, "StatusSftp" },
            { 676, "HeadingFailure" },
            { 712, "HeadingSuccess" },
            { 756, "ProxySocks4" },
            { 796, "ProxySocks5" },
            { 836, "ProxyNone" },
            { 872, "SslTypeAuto" },
            { 892, "SslTypeExplicit" },
            { 912, "PortLabel" },
            { 940, "AuthorizationFailed" },
            { 980, "AuthorizationSucceeded" },
            { 1028, "ModeActive" },
            { 1072, "ModePassive" },
            { 1118, "ConnectionTest" },
            { 1164, "CannotConnect" },
            { 1208, "TestSucceeded" },
            { 1258, "ReadingListing" },
            { 1302, "Authorizing" }
        };

        /// <summary>
        /// Gets the string at an offset.
        /// </summary>
        internal static string Get(int offset)
        {
            return strings[offset];
        }
    }
}

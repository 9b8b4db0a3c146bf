/*
 * Runs a step-by-step FTP connection test against one settings object and reports each step
 * through the MessageArrived event, with a final pass or fail through TestConnectionCompleted.
 * TestConnection opens the connection and then checks authorization by requesting a directory
 * listing. If authorization fails, it flips between active and passive mode once and retries. If
 * the connection cannot be opened, TryAnotherConfiguration cycles the proxy protocol and, for
 * FTPS, the SSL type, then starts a new attempt. Every change is written back into the supplied
 * settings object, which TestConnection returns on success. The cancel flag and the file-manager
 * lock are shared with CancelTestConnection, which may run while a test is in progress.
 */
namespace FtpConnectionTesting
{
    /// <summary>
    /// Represents a tester of FTP connection.
    /// </summary>
    internal sealed class FtpConnectionTestService : FtpConnectionTester.IFtpConnectionTester, System.IDisposable
    {
        #region Events

        /// <summary>
        /// Handler list behind MessageArrived; it is changed and invoked only under
        /// messageArrivedLock.
        /// </summary>
        private System.EventHandler<FtpConnectionTester.MessageArrivedEventArgs> messageArrived;

        private readonly object messageArrivedLock;

        /// <summary>
        /// Occurs when a message is arrived.
        /// </summary>
        public event System.EventHandler<FtpConnectionTester.MessageArrivedEventArgs> MessageArrived
        {
            add
            {
                lock (messageArrivedLock)
                    messageArrived += value;
            }
            remove
            {
                lock (messageArrivedLock)
                    messageArrived -= value;
            }
        }

        /// <summary>
        /// Raises MessageArrived event.
        /// </summary>
        /// <param name="e">An instance of MessageArrivedEventArgs</param>
        private void OnMessageArrived(FtpConnectionTester.MessageArrivedEventArgs e)
        {
            // The lock stays held while handlers run, so add or remove calls on another thread
            // wait until every handler has returned.
            lock (messageArrivedLock)
            {
                if (messageArrived != null)
                    messageArrived(this, e);
            }
        }

        private System.EventHandler<FtpConnectionTester.TestConnectionCompletedEventArgs> testConnectionCompleted;

        private readonly object testConnectionCompletedLock;

        /// <summary>
        /// Occurs when test setting connection has been completed.
        /// </summary>
        public event System.EventHandler<FtpConnectionTester.TestConnectionCompletedEventArgs> TestConnectionCompleted
        {
            add
            {
                lock (testConnectionCompletedLock)
                    testConnectionCompleted += value;
            }
            remove
            {
                lock (testConnectionCompletedLock)
                    testConnectionCompleted -= value;
            }
        }

        /// <summary>
        /// Raises TestConnectionCompleted event.
        /// </summary>
        /// <param name="e">An instance of TestConnectionCompletedEventArgs</param>
        private void OnTestConnectionCompleted(FtpConnectionTester.TestConnectionCompletedEventArgs e)
        {
            // As with MessageArrived, handlers run inside the lock, so subscription changes wait
            // for them to finish.
            lock (testConnectionCompletedLock)
            {
                if (testConnectionCompleted != null)
                    testConnectionCompleted(this, e);
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Owned by this tester: Dispose unhooks and disposes it and sets it to null, and every use
        /// checks for null first.
        /// </summary>
        private TransferEngine.FileManager.IFtpFileManager fileManager;

        private readonly TransferEngine.FileManager.Settings.IFtpConnectionSettings connectionSettings;

        /// <summary>
        /// Proxy values captured at construction; TryAnotherConfiguration reads the original
        /// protocol to choose the order of fallbacks, and the current values are what gets written
        /// back into connectionSettings.
        /// </summary>
        private TransferEngine.FileManager.Settings.FtpProxySetting originalProxySetting;

        private TransferEngine.FileManager.Settings.FtpProxySetting currentProxySetting;

        private DSUtilities.Controls.ProxyProtocol originalProxyProtocol;

        private DSUtilities.Controls.ProxyProtocol currentProxyProtocol;

        /// <summary>
        /// SSL type at construction versus the one in use; ChangeSslSettings allows one switch away
        /// from the original and fails when asked again.
        /// </summary>
        private TransferEngine.FileManager.Settings.SslType originalSslType;

        private TransferEngine.FileManager.Settings.SslType currentSslType;

        /// <summary>
        /// Set by CancelTestConnection and checked between steps, so a cancel takes effect at the
        /// next check rather than interrupting a call in progress.
        /// </summary>
        private bool isCanceled;

        /// <summary>
        /// Set after the first authorization failure flips the FTP mode and never reset. Once it is
        /// set, a later failure ends the test instead of flipping again or trying other proxy
        /// settings.
        /// </summary>
        private bool isModeSwitched;

        #endregion

        #region Public methods

        /// <summary>
        /// Tests FTP connection.
        /// </summary>
        /// <returns>Valid connection</returns>
        public TransferEngine.FileManager.Settings.IFtpConnectionSettings TestConnection()
        {
            // On success this returns the same settings object that was passed in, which may now
            // hold a changed mode, proxy, SSL type or port; on failure it returns null.
            return TestSettingConnection() ? connectionSettings : null;
        }

        /// <summary>
        /// Cancels testing connection.
        /// </summary>
        public void CancelTestConnection()
        {
            // The flag is set before the null check, so a tester whose file manager is already
            // disposed still stops at its next cancel check.
            isCanceled = true;
            if (fileManager == null)
                return;

            OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Error, FtpConnectionTester.Properties.Resources.GetTestCanceledMessage()));
            // Closing takes fileManagerLock, so this waits for any open or listing call holding
            // that lock to return first.
            CloseConnection();
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="fileManager">FTP file manager.</param>
        /// <param name="connectionSettings">Connection settings.</param>
        public FtpConnectionTestService(TransferEngine.FileManager.IFtpFileManager fileManager, TransferEngine.FileManager.Settings.IFtpConnectionSettings connectionSettings)
        {
            messageArrivedLock = new object();
            testConnectionCompletedLock = new object();
            // Created before Initialize so the locks exist before AddFtpEvents hooks handlers that
            // raise MessageArrived.
            fileManagerLock = new object();

            this.fileManager = fileManager;
            this.connectionSettings = connectionSettings;

            Initialize();
        }

        /// <summary> 
        /// Initializes.
        /// </summary>
        private void Initialize()
        {
            currentProxySetting = connectionSettings.ProxySetting;
            originalProxySetting = connectionSettings.ProxySetting;
            // Original and current start equal; a null proxy setting counts as ProxyProtocol.None.
            originalProxyProtocol = currentProxyProtocol = currentProxySetting == null ? DSUtilities.Controls.ProxyProtocol.None : currentProxySetting.ProxyProtocol;

            originalSslType = currentSslType = connectionSettings.SslType;

            // AutoReconnect is turned off on the supplied manager for the life of this tester and
            // is not restored on Dispose.
            if (fileManager != null)
                fileManager.AutoReconnect = false;

            AddFtpEvents();
        }

        /// <summary>
        /// Tests setting connection.
        /// </summary>
        /// <returns>Valid connection</returns>
        private bool TestSettingConnection()
        {
            // Runs at the start of every attempt, so each retry first reports the proxy and
            // protocol it is about to use.
            WriteConnectionInfo();

            if (isCanceled)
                return false;

            // A connection that opens hands over to TestAuthorization, whose result becomes the
            // result of this attempt.
            if (OpenConnection())
                return TestAuthorization();

            // A canceled status from the file manager ends the test with a failure notice and
            // without trying other configurations.
            if (fileManager != null && fileManager.ConnectionStatus == TransferEngine.FileManager.ConnectionStatus.Canceled)
            {
                NotifyFtpError();
                return false;
            }

            if (isCanceled)
                return false;

            // Failure is reported before deciding whether to retry, so every failed connection
            // attempt produces one error message.
            OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Error, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.CannotConnect())));

            // After a mode flip, a connection failure completes the test as failed instead of
            // going on to the proxy and SSL fallbacks.
            if (isModeSwitched)
            {
                OnTestConnectionCompleted(new FtpConnectionTester.TestConnectionCompletedEventArgs(false));
                return false;
            }

            // This recursion ends because each fallback chain reaches a branch in
            // TryAnotherConfiguration or ChangeSslSettings that returns false.
            return TryAnotherConfiguration();
        }

        /// <summary>
        /// Opens connection to FTP server.
        /// </summary>
        /// <returns>Opens connection to FTP server</returns>
        private bool OpenConnection()
        {
            // Holds fileManagerLock for the whole open call, so CloseConnection and Authorize on
            // other threads wait for it.
            lock (fileManagerLock)
                return fileManager != null && fileManager.OpenConnection(connectionSettings);
        }

        /// <summary>
        /// Tests FTP authorization side.
        /// </summary>
        /// <returns>Succeed FTP authorization</returns>
        private bool TestAuthorization()
        {
            if (isCanceled)
                return false;

            // Authorization counts as failed when the listing sets IsErrorOccurred, when a cancel
            // is seen, or when the file manager is gone.
            if (!OpenAuthorization())
            {
                OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Error, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.AuthorizationFailed())));

                if (isModeSwitched)
                {
                    NotifyFtpError();
                    return false;
                }

                // The flag is set before the recursive retry, so the second attempt neither flips
                // the mode again nor runs proxy fallbacks.
                isModeSwitched = true;

                // Any mode other than Active becomes Active. For example, Passive becomes Active
                // and Active becomes Passive.
                connectionSettings.Mode = connectionSettings.Mode == TransferEngine.FileManager.Settings.FtpMode.Active ? TransferEngine.FileManager.Settings.FtpMode.Passive : TransferEngine.FileManager.Settings.FtpMode.Active;

                // The open connection is closed so the retry reconnects with the new mode.
                CloseConnection();
                return TestSettingConnection();
            }

            // On success, two success messages are followed by exactly one
            // TestConnectionCompleted(true).
            OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Success, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.AuthorizationSucceeded())));

            OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Success, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.TestSucceeded())));

            OnTestConnectionCompleted(new FtpConnectionTester.TestConnectionCompletedEventArgs(true));
            return true;
        }

        /// <summary>
        /// Opens FTP authorization.
        /// </summary>
        /// <returns>Opens FTP authorization</returns>
        private bool OpenAuthorization()
        {
            OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Status, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.Authorizing())));

            OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Status, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.ReadingListing())));

            // Reports the mode used for the listing, so the status shows which side of a mode flip
            // is being tried.
            OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Status, connectionSettings.Mode == TransferEngine.FileManager.Settings.FtpMode.Passive ? string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.ModePassive()) : string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.ModeActive())));

            if (isCanceled)
                return false;

            // The listing result is not read; only the file manager's error flag afterwards
            // decides success.
            Authorize();

            // A null file manager, for example after Dispose, counts as failure.
            return fileManager != null && !fileManager.IsErrorOccurred;
        }

        /// <summary>
        /// Authorizes on FTP server
        /// </summary>
        private void Authorize()
        {
            lock (fileManagerLock)
            {
                if (fileManager != null)
                    fileManager.GetDirectoryListing();
            }
        }

        /// <summary>
        /// Notifies about FTP error.
        /// </summary>
        private void NotifyFtpError()
        {
            OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Error, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.CannotConnect())));
            OnTestConnectionCompleted(new FtpConnectionTester.TestConnectionCompletedEventArgs(false));
        }

        /// <summary>
        /// Tries to choose another configuration
        /// </summary>
        /// <returns>Successful tested connection</returns>
        private bool TryAnotherConfiguration()
        {
            // The original protocol fixes the order of fallbacks. From None the order is Socks4,
            // Socks5, then the SSL switch. From Socks4 it is Socks5, None, then SSL. From Socks5
            // it is Socks4, None, then SSL. The SSL switch resets the current protocol to the
            // original, so the whole cycle can run once more under the other SSL type.
            switch (originalProxyProtocol)
            {
                case DSUtilities.Controls.ProxyProtocol.None:
                    switch (currentProxyProtocol)
                    {
                        case DSUtilities.Controls.ProxyProtocol.None:
                            // Starting from no proxy, SOCKS needs the machine's local proxy host,
                            // which ChangeProxySettings looks up.
                            currentProxyProtocol = DSUtilities.Controls.ProxyProtocol.Socks4;
                            break;
                        case DSUtilities.Controls.ProxyProtocol.Socks4:
                            currentProxyProtocol = DSUtilities.Controls.ProxyProtocol.Socks5;
                            break;
                        case DSUtilities.Controls.ProxyProtocol.Socks5:

                            // At the end of the proxy cycle, the SSL switch either starts a second
                            // cycle or ends the test. ChangeSslSettings has already raised the
                            // failed completion before it returns false.
                            if (ChangeSslSettings())
                                break;

                            return false;
                    }
                    break;

                // From a SOCKS original, None is the last proxy tried before the SSL switch.
                case DSUtilities.Controls.ProxyProtocol.Socks4:
                    switch (currentProxyProtocol)
                    {
                        case DSUtilities.Controls.ProxyProtocol.None:
                            if (ChangeSslSettings())
                                break;

                            return false;
                        case DSUtilities.Controls.ProxyProtocol.Socks4:
                            currentProxyProtocol = DSUtilities.Controls.ProxyProtocol.Socks5;
                            break;
                        case DSUtilities.Controls.ProxyProtocol.Socks5:
                            currentProxyProtocol = DSUtilities.Controls.ProxyProtocol.None;
                            break;
                    }
                    break;

                case DSUtilities.Controls.ProxyProtocol.Socks5:
                    switch (currentProxyProtocol)
                    {
                        case DSUtilities.Controls.ProxyProtocol.None:

                            if (ChangeSslSettings())
                                break;

                            return false;
                        case DSUtilities.Controls.ProxyProtocol.Socks4:
                            currentProxyProtocol = DSUtilities.Controls.ProxyProtocol.None;
                            break;
                        case DSUtilities.Controls.ProxyProtocol.Socks5:
                            currentProxyProtocol = DSUtilities.Controls.ProxyProtocol.Socks4;
                            break;
                    }
                    break;
            }

            // A failure here means a SOCKS protocol is wanted but no enabled local proxy exists;
            // the test then ends as failed.
            if (!ChangeProxySettings())
            {
                OnTestConnectionCompleted(new FtpConnectionTester.TestConnectionCompletedEventArgs(false));
                return false;
            }

            // Starts a new attempt with the updated settings. For example, an FTP (non-FTPS)
            // server with no proxy gets three attempts: None, Socks4 and Socks5.
            return TestSettingConnection();
        }

        /// <summary>
        /// Changes Ssl settings for setting connection
        /// </summary>
        /// <returns>Changed Ssl settings</returns>
        private bool ChangeSslSettings()
        {
            // Only FTPS has an SSL alternative; any other protocol completes the test as failed
            // here.
            if (connectionSettings.Protocol == TransferEngine.FileManager.Settings.TransferProtocol.Ftps)
            {
                switch (originalSslType)
                {
                    case TransferEngine.FileManager.Settings.SslType.Auto:
                        switch (currentSslType)
                        {
                            case TransferEngine.FileManager.Settings.SslType.Auto:
                                // Resets the proxy cycle to its starting protocol, so that cycle
                                // runs again under the new SSL type.
                                currentProxyProtocol = originalProxyProtocol;
                                currentSslType = TransferEngine.FileManager.Settings.SslType.Explicit;
                                // The port is changed together with the SSL type and is written
                                // straight into the settings object that TestConnection returns.
                                connectionSettings.Port = 990;
                                break;
                            case TransferEngine.FileManager.Settings.SslType.Explicit:
                                // The SSL type was already switched once, so the fallbacks are
                                // used up.
                                OnTestConnectionCompleted(new FtpConnectionTester.TestConnectionCompletedEventArgs(false));
                                return false;
                        }
                        break;
                    case TransferEngine.FileManager.Settings.SslType.Explicit:
                        switch (currentSslType)
                        {
                            case TransferEngine.FileManager.Settings.SslType.Explicit:
                                currentProxyProtocol = originalProxyProtocol;
                                currentSslType = TransferEngine.FileManager.Settings.SslType.Auto;
                                connectionSettings.Port = 21;
                                break;
                            case TransferEngine.FileManager.Settings.SslType.Auto:
                                OnTestConnectionCompleted(new FtpConnectionTester.TestConnectionCompletedEventArgs(false));
                                return false;
                        }
                        break;
                }
                return true;
            }

            // Non-FTPS protocols have no SSL fallback, so the test ends as failed here.
            OnTestConnectionCompleted(new FtpConnectionTester.TestConnectionCompletedEventArgs(false));
            return false;
        }

        /// <summary>
        /// Changes proxy settings for setting connection.
        /// </summary>
        /// <returns>Changed proxy settings</returns>
        private bool ChangeProxySettings()
        {
            switch (currentProxyProtocol)
            {
                case DSUtilities.Controls.ProxyProtocol.None:
                    // None clears the proxy. Otherwise the setting is taken from the local machine
                    // when the original had no proxy, or reused when it did.
                    currentProxySetting = null;
                    break;
                case DSUtilities.Controls.ProxyProtocol.Socks4:
                case DSUtilities.Controls.ProxyProtocol.Socks5:

                    // When a proxy was configured originally, the original object is reused and
                    // only its ProxyProtocol is changed, which also mutates the instance that
                    // connectionSettings held at construction.
                    if (originalProxyProtocol == DSUtilities.Controls.ProxyProtocol.None)
                    {
                        DSUtilities.Controls.ProxySettings proxySetting = DSUtilities.Controls.DSProxySetting.GetLocalProxySettings();

                        if (proxySetting != null && proxySetting.Enabled)
                        {
                            var localProxySetting = new TransferEngine.FileManager.Settings.FtpProxySetting();
                            localProxySetting.Host = proxySetting.Host;
                            // Only the host comes from the local proxy settings; the port is
                            // always fixed at 1080.
                            localProxySetting.Port = 1080;
                            currentProxySetting = localProxySetting;
                        }
                        else
                            return false;
                    }
                    else
                        currentProxySetting = originalProxySetting;

                    // Stamps the protocol chosen by TryAnotherConfiguration onto whichever setting
                    // was picked.
                    currentProxySetting.ProxyProtocol = currentProxyProtocol;

                    break;
            }

            // The SSL type is written here, not in ChangeSslSettings, so both proxy and SSL
            // changes reach the settings object in one place.
            connectionSettings.ProxySetting = currentProxySetting;
            connectionSettings.SslType = currentSslType;

            // Closed so the next attempt opens a fresh connection with the new settings.
            CloseConnection();
            return true;
        }

        /// <summary>
        /// Adds FTP events
        /// </summary>
        private void AddFtpEvents()
        {
            // A null file manager leaves nothing to subscribe to, and the tester then raises only
            // its own messages.
            if (fileManager == null)
                return;

            fileManager.ResponseRead += FileManager_ResponseRead;
            fileManager.CommandSent += FileManager_CommandSent;
        }

        /// <summary>
        /// Removes Ftp events.
        /// </summary>
        private void RemoveFtpEvents()
        {
            if (fileManager == null)
                return;

            fileManager.ResponseRead -= FileManager_ResponseRead;
            fileManager.CommandSent -= FileManager_CommandSent;
        }

        /// <summary>
        /// Closes the connection once the file manager is idle.
        /// </summary>
        private void CloseConnection()
        {
            lock (fileManagerLock)
            {
                if (fileManager == null)
                    return;

                // Waits without sleeping until the file manager is no longer busy. It holds
                // fileManagerLock the whole time, so OpenConnection and Authorize on other threads
                // stay blocked until the close completes.
                while (fileManager.IsBusy)
                {
                }

                // Runs while the lock is still held, so no open or listing call can start between
                // the busy check and the close.
                fileManager.CloseConnection();
            }
        }

        #region Support Properties, Methods and Events

        private readonly object fileManagerLock;

        /// <summary>
        /// Checks whether an FTP command or response is to be shown to the user.
        /// </summary>
        /// <param name="text">Ftp command or response</param>
        /// <returns>True, if the command or response is to be shown; otherwise - false</returns>
        private static bool ShouldDisplay(string text)
        {
            // By De Morgan this is true when the text contains any of the first eight filter
            // strings, or starts with any of the last three (case-insensitive, current culture);
            // all other text is hidden. A null text throws.
            return !(!text.Contains(Resources2.LogFilterStrings.Get(342))
                    && !text.Contains(Resources2.LogFilterStrings.Get(352))
                    && !text.Contains(Resources2.LogFilterStrings.Get(362))
                    && !text.Contains(Resources2.LogFilterStrings.Get(372))
                    && !text.Contains(Resources2.LogFilterStrings.Get(382))
                    && !text.Contains(Resources2.LogFilterStrings.Get(392))
                    && !text.Contains(Resources2.LogFilterStrings.Get(402))
                    && !text.Contains(Resources2.LogFilterStrings.Get(412))
                    && !text.StartsWith(Resources2.LogFilterStrings.Get(422), System.StringComparison.CurrentCultureIgnoreCase)
                    && !text.StartsWith(Resources2.LogFilterStrings.Get(434), System.StringComparison.CurrentCultureIgnoreCase))
                   || text.StartsWith(Resources2.LogFilterStrings.Get(446), System.StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Reports the proxy and protocol in use.
        /// </summary>
        private void WriteConnectionInfo()
        {
            switch (currentProxyProtocol)
            {
                case DSUtilities.Controls.ProxyProtocol.None:
                    OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Status, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.ProxyNone())));
                    break;
                case DSUtilities.Controls.ProxyProtocol.Socks4:
                    OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Status, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.ProxySocks4())));
                    break;
                case DSUtilities.Controls.ProxyProtocol.Socks5:
                    OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Status, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.ProxySocks5())));
                    break;
            }

            switch (connectionSettings.Protocol)
            {
                case TransferEngine.FileManager.Settings.TransferProtocol.Ftp:
                    OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Status, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.StatusFtp())));
                    break;
                case TransferEngine.FileManager.Settings.TransferProtocol.Ftps:
                    switch (connectionSettings.SslType)
                    {
                        case TransferEngine.FileManager.Settings.SslType.Auto:

                            // The FTPS line is built from a format string taking four values:
                            // protocol label, SSL type label, port label and port number.
                            OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Status, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LogFilterStrings.Get(458), Resources2.LocalizedStrings.StatusFtps(), Resources2.LocalizedStrings.SslTypeAuto(), Resources2.LocalizedStrings.PortLabel(), connectionSettings.Port)));
                            break;
                        default:

                            // Any SSL type other than Auto is reported with the explicit label.
                            OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Status, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LogFilterStrings.Get(458), Resources2.LocalizedStrings.StatusFtps(), Resources2.LocalizedStrings.SslTypeExplicit(), Resources2.LocalizedStrings.PortLabel(), connectionSettings.Port)));

                            break;
                    }
                    break;
                case TransferEngine.FileManager.Settings.TransferProtocol.Sftp:
                    OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Status, string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources2.LocalizedStrings.StatusSftp())));
                    break;
            }
        }

        /// <summary>
        /// Notifies user about sent FTP command.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">An instance of CommandSentEventArgs</param>
        private void FileManager_CommandSent(object sender, TransferEngine.FileManager.CommandSentEventArgs e)
        {
            // Commands and responses from the file manager go out as Information messages, and
            // only when ShouldDisplay lets them through.
            if (ShouldDisplay(e.Command))
                OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Information, e.Command));
        }

        /// <summary>
        /// Notifies user about readed response from FTP server.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">An instance of ResponseReadEventArgs</param>
        private void FileManager_ResponseRead(object sender, TransferEngine.FileManager.ResponseReadEventArgs e)
        {
            if (ShouldDisplay(e.Response))
                OnMessageArrived(new FtpConnectionTester.MessageArrivedEventArgs(FtpConnectionTester.MessageType.Information, e.Response));
        }
        #endregion

        /// <summary>
        /// Releases the owned file manager, then suppresses the finalizer, which would do nothing
        /// more.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private bool isDisposed;

        /// <summary>
        /// Only the disposing path touches the file manager; the finalizer path just marks the
        /// instance as disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // Events are unhooked before disposal so the disposed manager no longer holds
                    // this tester's handlers; a repeat Dispose finds the field null and skips it.
                    if (fileManager != null)
                    {
                        RemoveFtpEvents();
                        fileManager.Dispose();
                        fileManager = null;
                    }
                }
            }

            // Set on every call, including from the finalizer.
            isDisposed = true;
        }

        /// <summary>
        /// Passes false, so the file manager is not touched from the finalizer thread.
        /// </summary>
        ~FtpConnectionTestService()
        {
            Dispose(false);
        }
    }
}

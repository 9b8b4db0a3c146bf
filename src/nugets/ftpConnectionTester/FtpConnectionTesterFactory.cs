using System;
using FtpConnectionTesting;
using RebexFileManager;
using TransferEngine.FileManager;
using TransferEngine.FileManager.Settings;

namespace FtpConnectionTester
{
    /// <summary>
    /// Class for getting an object of object which implements <see cref="IFtpConnectionTester"/> interface.
    /// </summary>
    public class FtpConnectionTesterFactory
    {
        #region Instance -------------------------------------------------------------------
        static FtpConnectionTesterFactory()
        {
        }
        
        public FtpConnectionTesterFactory()
        {
        }

        /// <summary>
        /// Gets an instance of the object.
        /// </summary>
        public static FtpConnectionTesterFactory Instance
        {
            get
            {
                return Nested.Instance;
            }
        }

        /// <summary>
        /// Defines a private nested <see langword="class"/> to hold the singleton <see langword="static"/> instance.
        /// </summary>
        private class Nested
        {
            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit.
            static Nested()
            {
            }

            /// <summary>
            /// The static singleton instance.
            /// </summary>
            internal static readonly FtpConnectionTesterFactory Instance = new FtpConnectionTesterFactory();
        }
        #endregion

        #region Public Methods --------------------------------------------------------------
        /// <summary>
        /// Creates the FTP file manager.
        /// </summary>
        /// <param name="transferProtocol">The transfer protocol.</param>
        public IFtpFileManager CreateFtpFileManager(TransferProtocol transferProtocol)
        {
            // Select protocol
            switch (transferProtocol)
            {
                case TransferProtocol.Ftp: return RebexFileManagerFactory.Instance.CreateFtpFileManager();
                case TransferProtocol.Ftps: return RebexFileManagerFactory.Instance.CreateFtpsFileManager();
                case TransferProtocol.Sftp: return RebexFileManagerFactory.Instance.CreateSftpFileManager();
                default: return null;
            }
        }
        
        /// <summary>
        /// Creates an object which implements <see cref="IFtpConnectionTester" /> interface.
        /// </summary>
        /// <param name="connectionSettings">The FTP connection settings.</param>
        /// <returns>An object that implements the <see cref="IFtpConnectionTester" /> interface.</returns>
        public IFtpConnectionTester CreateFtpConnectionTester(IFtpConnectionSettings connectionSettings)
        {
            return this.CreateFtpConnectionTester(this.CreateFtpFileManager(connectionSettings.Protocol), connectionSettings);
        }

        /// <summary>
        /// Creates an instance of <see cref="FtpTestConnectionForm"/> class.
        /// </summary>
        /// <param name="connectionSettings">The FTP connection settings.</param>
        /// <param name="ftpProxySetting">The FTP proxy settings.</param>
        /// <returns>An instance of <see cref="FtpTestConnectionForm"/> class.</returns>
        public FtpTestConnectionForm CreateFtpTestConnectionForm(IFtpConnectionSettings connectionSettings, FtpProxySetting ftpProxySetting)
        {
            if (connectionSettings == null)
                throw new ArgumentNullException();

            return new FtpTestConnectionForm(connectionSettings, ftpProxySetting);
        }
        #endregion

        #region Public Methods --------------------------------------------------------------
        /// <summary>
        /// Creates an object which implements <see cref="IFtpConnectionTester" /> interface.
        /// </summary>
        /// <param name="ftpFileManager">The FTP file manager.</param>
        /// <param name="ftpConnectionSettings">The FTP connection settings.</param>
        /// <returns>An object that implements the <see cref="IFtpConnectionTester" /> interface.</returns>
        public IFtpConnectionTester CreateFtpConnectionTester(IFtpFileManager ftpFileManager, IFtpConnectionSettings ftpConnectionSettings)
        {
            if (ftpFileManager == null || ftpConnectionSettings == null)
                throw new ArgumentNullException();

            return new FtpConnectionTestService(ftpFileManager, ftpConnectionSettings);
        }
        #endregion
    }
}

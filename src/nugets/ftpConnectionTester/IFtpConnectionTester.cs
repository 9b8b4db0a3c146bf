using System;
using TransferEngine.FileManager.Settings;

namespace FtpConnectionTester
{
    /// <summary>
    /// Tests an FTP, FTPS or SFTP connection and reports each step.
    /// </summary>
    public interface IFtpConnectionTester : IDisposable
    {
        /// <summary>
        /// Occurs when a step, command or reply is to be shown.
        /// </summary>
        event EventHandler<MessageArrivedEventArgs> MessageArrived;

        /// <summary>
        /// Occurs when the test has ended.
        /// </summary>
        event EventHandler<TestConnectionCompletedEventArgs> TestConnectionCompleted;

        /// <summary>
        /// Tests the connection.
        /// </summary>
        /// <returns>The settings that worked, or <c>null</c>.</returns>
        IFtpConnectionSettings TestConnection();

        /// <summary>
        /// Cancels the test.
        /// </summary>
        void CancelTestConnection();
    }
}

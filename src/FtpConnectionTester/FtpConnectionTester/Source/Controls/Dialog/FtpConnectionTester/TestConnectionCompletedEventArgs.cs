namespace FtpConnectionTester
{
    using System;


    /// <summary>
    /// Connection Complete event args.
    /// </summary>
    public class TestConnectionCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Internal, so only this assembly can create these args; other code can only read the
        /// result.
        /// </summary>
        internal TestConnectionCompletedEventArgs(bool isConnectionSuccessful)
        {
            this.IsConnectionSuccessful = isConnectionSuccessful;
        }

        /// <summary>
        /// Gets a value indicating whether this is IsConnectionSuccessful.
        /// </summary>
        /// <value>
        ///   <c>true</c> if  IsConnectionSuccessful; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnectionSuccessful
        {
            get;
            // Only the constructor assigns this, so the result never changes after creation.
            private set;
        }
    }
}

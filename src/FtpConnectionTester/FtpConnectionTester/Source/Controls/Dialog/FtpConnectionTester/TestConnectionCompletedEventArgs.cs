namespace FtpConnectionTester
{
    using System;
    using System.Runtime.CompilerServices;


    /// <summary>
    /// Connection Complete event args.
    /// </summary>
    public class TestConnectionCompletedEventArgs : EventArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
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
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
    }
}

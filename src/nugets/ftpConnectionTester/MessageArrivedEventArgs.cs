using System;

namespace FtpConnectionTester
{
    /// <summary>
    /// Provides data for the <see cref="IFtpConnectionTester.MessageArrived"/> event.
    /// </summary>
    public class MessageArrivedEventArgs : EventArgs
    {
        #region Public Properties (inc. Overridden Properties) -------------------------------
        
        /// <summary>
        /// Gets the message.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets the type of the message.
        /// </summary>
        public MessageType MessageType { get; private set; }
        #endregion

        #region Constructors (inc. Static Constructor) ---------------------------------------

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageArrivedEventArgs" /> class.
        /// </summary>
        /// <param name="messageType">Type of the message.</param>
        /// <param name="message">The message.</param>
        public MessageArrivedEventArgs(MessageType messageType, string message)
        {
            this.MessageType = messageType;
            this.Message = message;
        }
        #endregion
    }
}

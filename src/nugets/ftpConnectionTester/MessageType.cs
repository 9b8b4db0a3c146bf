namespace FtpConnectionTester
{
    /// <summary>
    /// The kind of a <see cref="MessageArrivedEventArgs"/> message.
    /// </summary>
    public enum MessageType
    {
        Error,
        Status,
        Success,
        Information
    }
}

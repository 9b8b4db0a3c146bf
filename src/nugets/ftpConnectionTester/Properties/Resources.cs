using System.Drawing;
using System.Resources;

namespace FtpConnectionTester.Properties
{
    /// <summary>
    /// The connection tester's own resources: the cancel message and the dialog's pictures.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("FtpConnectionTester.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Gets the message shown when the test is canceled.
        /// </summary>
        internal static string GetTestCanceledMessage()
        {
            return resourceManager.GetString("TestCanceled");
        }

        /// <summary>
        /// Gets the icon of a failed test.
        /// </summary>
        internal static Bitmap GetTestFailedImage()
        {
            return (Bitmap)resourceManager.GetObject("TestFailed");
        }

        /// <summary>
        /// Gets the icon of a successful test.
        /// </summary>
        internal static Bitmap GetTestSucceededImage()
        {
            return (Bitmap)resourceManager.GetObject("TestSucceeded");
        }

        /// <summary>
        /// Gets the picture of the server.
        /// </summary>
        internal static Bitmap GetServerImage()
        {
            return (Bitmap)resourceManager.GetObject("Server");
        }

        /// <summary>
        /// Gets the picture of the desktop.
        /// </summary>
        internal static Bitmap GetDesktopImage()
        {
            return (Bitmap)resourceManager.GetObject("Desktop");
        }
    }
}

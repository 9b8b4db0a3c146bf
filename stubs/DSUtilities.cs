// Stand-in for the maker's DSUtilities library (no registry serves it): the machine's proxy
// setting, the screen's DPI scale and the base form of the product's dialogs.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DSUtilities.Controls
{
    public enum ProxyProtocol
    {
        None,
        Socks4,
        Socks5
    }

    public class ProxySettings
    {
        public bool Enabled { get; set; }
        public string Host { get; set; }
    }

    public static class DSProxySetting
    {
        /// <summary>
        /// Reads the machine's proxy from the standard all_proxy (or ALL_PROXY) environment variable,
        /// such as socks5://proxyhost:1080; not enabled when it is unset.
        /// </summary>
        public static ProxySettings GetLocalProxySettings()
        {
            Uri proxy;
            bool enabled = Uri.TryCreate(Environment.GetEnvironmentVariable("all_proxy") ?? Environment.GetEnvironmentVariable("ALL_PROXY"), UriKind.Absolute, out proxy);
            return new ProxySettings { Enabled = enabled, Host = enabled ? proxy.Host : null };
        }
    }
}

namespace DSUtilities
{
    public static class DpiScaleFactors
    {
        /// <summary>
        /// Gets the horizontal DPI of the screen relative to 96 DPI.
        /// </summary>
        public static float ScaleFactorX
        {
            get
            {
                using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                    return graphics.DpiX / 96f;
            }
        }
    }
}

namespace DSUtilities.Templates
{
    /// <summary>
    /// The base form: a heading inside the control area on top, and the command area at the bottom.
    /// </summary>
    public class ThemedFormTemplate : Form
    {
        protected Label lblHeading;
        protected Panel pnlControlArea;
        protected Panel pnlCommandArea;

        public ThemedFormTemplate()
        {
            lblHeading = new Label { Name = "lblHeading" };
            lblHeading.Font = new Font(lblHeading.Font.FontFamily, 12f, FontStyle.Bold);
            pnlControlArea = new Panel { Name = "pnlControlArea", Dock = DockStyle.Top };
            pnlControlArea.Controls.Add(lblHeading);
            pnlCommandArea = new Panel { Name = "pnlCommandArea", Dock = DockStyle.Bottom };
            Controls.Add(pnlCommandArea);
            Controls.Add(pnlControlArea);
        }
    }
}

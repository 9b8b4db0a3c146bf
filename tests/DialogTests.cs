using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TransferEngine.FileManager.Settings;
using Xunit;

namespace FtpConnectionTester.Tests
{
    /// <summary>
    /// The dialog as a host shows it; needs a display (Xvfb).
    /// </summary>
    [Collection("servers")]
    public class DialogTests
    {
        private readonly Servers servers;

        public DialogTests(Servers servers)
        {
            this.servers = servers;
        }

        [Fact]
        public void Dialog_ShowsTheStepsAndTheResultThenCloses()
        {
            FtpConnectionSettings settings = servers.Settings(TransferProtocol.Ftp);
            string heading = null;
            string[] items = null;

            FtpTestConnectionForm form = ShowUntil(settings, dialog =>
            {
                // The cancel button reads "Close" only once the test has ended, so the checks wait
                // for that.
                if (dialog.cancelButton.Text != "Close")
                    return false;
                // Searching all children is needed because the heading sits inside the control
                // area panel. Single throws unless exactly one control matches.
                heading = dialog.Controls.Find("lblHeading", true).Single().Text;
                items = dialog.messageList.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
                return true;
            });

            Assert.True(form.IsConnectionSuccessful);
            Assert.Same(settings, form.NewConnectionSettings);
            Assert.Equal("The connection test succeeded", heading);
            Assert.Contains("Authorization succeeded", items);
        }

        [Fact]
        public void Dialog_ClosedWhileTesting_CancelsTheTestAndCloses()
        {
            // The server holds a wrong login for seconds, so the test is still running when the dialog closes.
            FtpTestConnectionForm form = ShowUntil(servers.Settings(TransferProtocol.Ftp, "wrong"), dialog => true);

            Assert.False(form.IsConnectionSuccessful);
            Assert.Contains(Properties.Resources.GetTestCanceledMessage(), form.messageList.Items.Cast<ListViewItem>().Select(item => item.Text));
        }

        /// <summary>
        /// Shows the dialog and closes it once <paramref name="closeWhen"/> says so; returns it when it has closed.
        /// </summary>
        private static FtpTestConnectionForm ShowUntil(IFtpConnectionSettings settings, Func<FtpTestConnectionForm, bool> closeWhen)
        {
            FtpTestConnectionForm form = null;
            // Windows Forms needs an STA thread with its own message loop. Application.Run blocks
            // that thread until the form closes.
            var thread = new Thread(() =>
            {
                form = FtpConnectionTesterFactory.Instance.CreateFtpTestConnectionForm(settings, null);
                // A Forms timer raises Tick on the dialog's thread, so closeWhen may read the
                // controls directly.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (sender, e) =>
                {
                    if (!closeWhen(form))
                        return;
                    timer.Stop();
                    form.Close();
                };
                // The timer starts only once the dialog is shown, so nothing is read or closed
                // before then.
                form.Shown += (sender, e) => timer.Start();
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // The timeout turns a dialog that never closes into a failed assertion rather than a
            // hung run.
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the dialog did not close");
            return form;
        }
    }
}

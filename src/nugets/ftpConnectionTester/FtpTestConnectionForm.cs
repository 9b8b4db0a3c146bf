using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using DSCustomControls;
using DSUtilities;
using DSUtilities.Templates;
using Interop;
using Resources2;
using TransferEngine.FileManager.Settings;

namespace FtpConnectionTester
{
    /// <summary>
    /// Represents a form which tests an FTP connection and displays the progress of the test.
    /// </summary>
    public sealed partial class FtpTestConnectionForm : ThemedFormTemplate
    {
        #region Private Fields ---------------------------------------------------------------
        private IFtpConnectionSettings _tempConnectionSettings;
        private readonly FtpProxySetting _proxySettings;
        private IFtpConnectionTester _ftpConnectionTester;
        private bool _isThreadRunning; // A thread is running the test connection process.
        private CultureInfo _uiCulture;
        private System.ComponentModel.IContainer components = null;
        private bool _disposed;
        #endregion

        #region Windows Forms Designer ------------------------------------------------------
        internal ListView messageList;
        internal ColumnHeader messageColumn;
        internal PictureBox resultIcon;
        internal Button cancelButton;
        private PictureBox picServer;
        private PictureBox picDesktop;
        private ConnectionLines connectionLines1;
        #endregion
        
        #region Public Properties (inc. Overridden Properties) -------------------------------
        
        /// <summary>
        /// Gets the new connection settings.
        /// </summary>
        public IFtpConnectionSettings NewConnectionSettings { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the test connection process successful.
        /// </summary>
        public bool IsConnectionSuccessful { get; private set; }
        #endregion

        #region Constructors (inc. Static Constructor) ---------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="FtpTestConnectionForm"/> class.
        /// </summary>
        /// <param name="connectionSettings">The FTP connection settings.</param>
        /// <param name="proxySettings">The FTP proxy settings.</param>
        internal FtpTestConnectionForm(IFtpConnectionSettings connectionSettings, FtpProxySetting proxySettings)
        {
            InitializeComponent();
            // Column width follows the horizontal DPI scale, e.g. a factor of 1.5 gives 525
            // pixels.
            this.messageColumn.Width = (int) (350.0 * DpiScaleFactors.ScaleFactorX);
            this._tempConnectionSettings = connectionSettings;
            this._proxySettings = proxySettings;
            // Must run before Load, which passes _uiCulture to the worker thread.
            AssignUICulture();
            // Subscribed in the constructor so messages raised as soon as the thread starts in
            // Load are not missed.
            GetConnectionTester();
        }
        #endregion

        #region Private Methods --------------------------------------------------------------
        /// <summary>
        /// Handles the Load event of the frmTestConnection control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void frmTestConnection_Load(object sender, EventArgs e)
        {
            ApplyListViewStyle();
            // Background thread, so an unfinished test does not keep the process alive. It takes
            // the culture captured in the constructor so tester messages are formatted like the
            // UI.
            var thread = new Thread(StartTestConnection) { IsBackground = true, Name = TxtTestConnectionThreadName, CurrentCulture = _uiCulture, CurrentUICulture = _uiCulture };
            thread.Start();
        }

        /// <summary>
        /// Handles the FormClosing event of the frmTestConnection control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="FormClosingEventArgs"/> instance containing the event data.</param>
        private void frmTestConnection_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Do not allow user to close the form if a thread is currently running.
            if (this._isThreadRunning)
                e.Cancel = true;
            else
            {
                // A task is used so the tester's cancellation call never runs on the UI thread;
                // its bool result is always false and nothing reads it.
                var task = new System.Threading.Tasks.Task<bool>(CancelTestConnection);
                task.Start();
                // Set before the task finishes so that any further close request while
                // cancellation is pending is refused by the check above.
                this._isThreadRunning = true;

                // This close is always cancelled; the form is closed later from the continuation
                // through CloseForm.
                e.Cancel = true;
                // The continuation runs off the UI thread, so it must close through CloseForm,
                // which marshals itself back.
                task.ContinueWith(task1 =>
                    {
                        // Unsubscribing before closing stops late messages or a completion from
                        // touching controls of a closing form.
                        this._ftpConnectionTester.MessageArrived -= this.FtpConnectionTester_MessageArrived;
                        this._ftpConnectionTester.TestConnectionCompleted -= this.FtpConnectionTester_TestConnectionCompleted;
                        task.Dispose();
                        this.CloseForm();
                    });
            }
        }

        /// <summary>
        /// Handles the TestConnectionCompleted event of the FtpTestConnection control.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The <see cref="TestConnectionCompletedEventArgs"/> instance containing the event data.</param>
        private void FtpConnectionTester_TestConnectionCompleted(object sender, TestConnectionCompletedEventArgs e)
        {
            this.IsConnectionSuccessful = e.IsConnectionSuccessful;
            // Copied on every completion, success or failure, so callers should check
            // IsConnectionSuccessful first.
            this.NewConnectionSettings = this._tempConnectionSettings;
            this.ApplyChangeInUI();
        }

        /// <summary>
        /// Handles the messageArrived event of the FtpTestConnection control.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The <see cref="MessageArrivedEventArgs"/> instance containing the event data.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void FtpConnectionTester_MessageArrived(object sender, MessageArrivedEventArgs e)
        {
            this.WriteMessage(e);
        }
        
        /// <summary>
        /// Starts the test connection process.
        /// </summary>
        private void StartTestConnection()
        {
            // The settings returned by the tester replace the temporary ones. If the tester raises
            // TestConnectionCompleted before TestConnection returns, NewConnectionSettings
            // receives the value held before this assignment.
            this._tempConnectionSettings = this._ftpConnectionTester.TestConnection();
        }

        /// <summary>
        /// Cancels the test connection process.
        /// </summary>
        /// <returns>Always <c>false</c>.</returns>
        private bool CancelTestConnection()
        {
            this._ftpConnectionTester.CancelTestConnection();
            return false;
        }

        /// <summary>
        /// Creates the FTP connection tester and subscribes to its events.
        /// </summary>
        private void GetConnectionTester()
        {
            // The proxy passed to the constructor overwrites whatever proxy the settings object
            // carries. This happens before the tester is created from that same object.
            this._tempConnectionSettings.ProxySetting = this._proxySettings; // Reset to original settings
            this._ftpConnectionTester = FtpConnectionTesterFactory.Instance.CreateFtpConnectionTester(this._tempConnectionSettings);
            this._ftpConnectionTester.MessageArrived += this.FtpConnectionTester_MessageArrived;
            this._ftpConnectionTester.TestConnectionCompleted += this.FtpConnectionTester_TestConnectionCompleted;
        }
        
        /// <summary>
        /// Applies the change in UI.
        /// </summary>
        private void ApplyChangeInUI()
        {
            // Re-enters itself on the UI thread. With no handle yet, or once disposed, it runs
            // directly on the calling thread instead.
            if (this.IsHandleCreated && this.InvokeRequired && !IsDisposed)
            {
                this.BeginInvoke(new MethodInvoker(ApplyChangeInUI));
                return;
            }

            if (this.IsConnectionSuccessful)
            {
                this.lblHeading.Text = string.Format(Thread.CurrentThread.CurrentUICulture, LocalizedStrings.HeadingSuccess());
                this.resultIcon.Image = Properties.Resources.GetTestSucceededImage();
                this.resultIcon.BringToFront();
            }
            else
            {
                this.lblHeading.Text = string.Format(Thread.CurrentThread.CurrentUICulture, LocalizedStrings.HeadingFailure());
                this.resultIcon.Image = Properties.Resources.GetTestFailedImage();
                // Redraws the server image onto itself in its disabled look, so the picture is
                // changed in place rather than replaced.
                ControlPaint.DrawImageDisabled(System.Drawing.Graphics.FromImage(this.picServer.Image), this.picServer.Image, 0, 0, System.Drawing.Color.Transparent);
                this.resultIcon.BringToFront();
                this.picServer.Enabled = false;
            }

            // The cancel button becomes the Close button once a result is shown, so it takes
            // focus.
            this.cancelButton.Focus();
            this.cancelButton.Text = string.Format(Thread.CurrentThread.CurrentUICulture, LocalizedStrings.Close());
        }

        /// <summary>
        /// Writes the message.
        /// </summary>
        /// <param name="e">The <see cref="MessageArrivedEventArgs"/> instance containing the event data.</param>
        private void WriteMessage(MessageArrivedEventArgs e)
        {
            MethodInvoker method = () =>
                {
                    var lvi = new ListViewItem(e.Message);
                    switch (e.MessageType)
                    {
                        case MessageType.Error:
                            lvi.ForeColor = System.Drawing.Color.Red;
                            break;
                        case MessageType.Status:
                            lvi.ForeColor = System.Drawing.SystemColors.HotTrack;
                            break;
                        case MessageType.Success:
                            lvi.ForeColor = System.Drawing.Color.Green;
                            break;
                    }
                    this.messageList.Items.Add(lvi).EnsureVisible();
                };

            // Same marshalling rule as ApplyChangeInUI: posts to the UI thread only while a live
            // handle exists, otherwise it adds the item on the caller's thread.
            if (this.IsHandleCreated && this.InvokeRequired && !IsDisposed)
            {
                this.BeginInvoke(method);
                return;
            }
            
            method();
        }

        /// <summary>
        /// Closes the form.
        /// </summary>
        private void CloseForm()
        {
            if (this.IsHandleCreated && this.InvokeRequired && !IsDisposed)
            {
                this.BeginInvoke(new MethodInvoker(CloseForm));
                return;
            }

            // Without unhooking, Close below would raise FormClosing again, which would cancel it
            // and start another cancellation.
            this.FormClosing -= this.frmTestConnection_FormClosing;
            this._ftpConnectionTester.Dispose();
            Close();
        }
        
        /// <summary>
        /// Assigns the user and name formatting based on UI current culture.
        /// </summary>
        private void AssignUICulture()
        {
            this._uiCulture = Thread.CurrentThread.CurrentUICulture;
        }

        /// <summary>
        /// Applies the window theme to the list view and enables its double buffering.
        /// </summary>
        private void ApplyListViewStyle()
        {
            // LVM_SETEXTENDEDLISTVIEWSTYLE with LVS_EX_DOUBLEBUFFER.
            if (!(NativeMethods.SetWindowTheme(this.messageList.Handle, ListViewThemeName, null) > 0))
                NativeMethods.SendMessage(this.messageList.Handle, 0x1036, new IntPtr(0x10000), new IntPtr(0x10000));
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.UserControl"/> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Call our code first because base.Dispose() would dispose our disposables before our code finished executing
                if (disposing && components != null)
                {
                    // Dispose managed resources.
                    components.Dispose();
                    components = null;
                    _disposed = true;
                }

                base.Dispose(disposing);
            }
        }
        #endregion

        #region Windows Forms Designer Generated Code ---------------------------------------
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FtpTestConnectionForm));
            this.messageList = new System.Windows.Forms.ListView();
            this.messageColumn = new System.Windows.Forms.ColumnHeader();
            this.cancelButton = new System.Windows.Forms.Button();
            this.picServer = new System.Windows.Forms.PictureBox();
            this.picDesktop = new System.Windows.Forms.PictureBox();
            this.resultIcon = new System.Windows.Forms.PictureBox();
            this.connectionLines1 = new DSCustomControls.ConnectionLines();
            this.pnlCommandArea.SuspendLayout();
            this.pnlControlArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picServer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDesktop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.resultIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            resources.ApplyResources(this.lblHeading, "lblHeading");
            // 
            // pnlCommandArea
            // 
            this.pnlCommandArea.Controls.Add(this.cancelButton);
            resources.ApplyResources(this.pnlCommandArea, "pnlCommandArea");
            // 
            // pnlControlArea
            // 
            this.pnlControlArea.Controls.Add(this.connectionLines1);
            this.pnlControlArea.Controls.Add(this.picDesktop);
            this.pnlControlArea.Controls.Add(this.resultIcon);
            this.pnlControlArea.Controls.Add(this.picServer);
            resources.ApplyResources(this.pnlControlArea, "pnlControlArea");
            this.pnlControlArea.Controls.SetChildIndex(this.lblHeading, 0);
            this.pnlControlArea.Controls.SetChildIndex(this.picServer, 0);
            this.pnlControlArea.Controls.SetChildIndex(this.resultIcon, 0);
            this.pnlControlArea.Controls.SetChildIndex(this.picDesktop, 0);
            this.pnlControlArea.Controls.SetChildIndex(this.connectionLines1, 0);
            // 
            // lvMessages
            // 
            resources.ApplyResources(this.messageList, "lvMessages");
            this.messageList.AutoArrange = false;
            this.messageList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.messageList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.messageColumn});
            this.messageList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.messageList.MultiSelect = false;
            this.messageList.Name = "lvMessages";
            this.messageList.ShowGroups = false;
            this.messageList.UseCompatibleStateImageBehavior = false;
            this.messageList.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.messageColumn, "columnHeader1");
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.cancelButton, "btnCancel");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "btnCancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // picServer
            // 
            resources.ApplyResources(this.picServer, "picServer");
            this.picServer.BackColor = System.Drawing.Color.Transparent;
            this.picServer.Image = Properties.Resources.GetServerImage();
            this.picServer.Name = "picServer";
            this.picServer.TabStop = false;
            // 
            // picDesktop
            // 
            this.picDesktop.BackColor = System.Drawing.Color.Transparent;
            this.picDesktop.Image = Properties.Resources.GetDesktopImage();
            resources.ApplyResources(this.picDesktop, "picDesktop");
            this.picDesktop.Name = "picDesktop";
            this.picDesktop.TabStop = false;
            // 
            // imgTestResult
            // 
            this.resultIcon.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.resultIcon, "imgTestResult");
            this.resultIcon.Name = "imgTestResult";
            this.resultIcon.TabStop = false;
            // 
            // connectionLines1
            // 
            resources.ApplyResources(this.connectionLines1, "connectionLines1");
            this.connectionLines1.Name = "connectionLines1";
            // 
            // frmTestConnection
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.messageList);
            this.Name = "frmTestConnection";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmTestConnection_FormClosing);
            this.Load += new System.EventHandler(this.frmTestConnection_Load);
            this.Controls.SetChildIndex(this.pnlControlArea, 0);
            this.Controls.SetChildIndex(this.messageList, 0);
            this.Controls.SetChildIndex(this.pnlCommandArea, 0);
            this.pnlCommandArea.ResumeLayout(false);
            this.pnlCommandArea.PerformLayout();
            this.pnlControlArea.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picServer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDesktop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.resultIcon)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}

/*
 * Downloads an update file from a URL into the temp folder while showing progress, then runs it
 * with the given arguments, waits for it to exit and closes with DialogResult.OK. Both
 * constructors start the download immediately, before the caller shows the form, and progress and
 * completion arrive as WebClient events that update the bar and size label. A failed or cancelled
 * download deletes the partial file and ends with Cancel. Optional update notes can be expanded
 * inside the form by growing its height. They can also be shown again in a separate dialog after
 * the installer finishes, before the optional relaunch of the current executable.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Net;
using System.Diagnostics;

namespace Common.Class.EditorClasses {
    public class FrmUpdate : Form {
        /// <summary>
        /// Full path of the downloaded file in the temp folder. startDownload sets it, and the
        /// completion handler uses it to run or delete the file.
        /// </summary>
        string tempFile;
        WebClient client;
        string args;
        string appName;
        string updateNotes;
        bool restart;
        bool ShowNotesAfterInstall;
        Icon icon;
        /// <summary>
        /// Form size captured right after InitializeComponent in the notes constructor. The notes
        /// panel counts as open whenever the current height differs from it.
        /// </summary>
        Size orginalSize;
        private IContainer components;
        ProgressBar progressBar1;
        Label lblLine1;
        Button btnCancel;
        Label lblLine2;
        Label lblSize;
        TextBox txtUpdateNotes;
        LinkLabel linkShowNotes;
        Button btnOKNotes;

        /// <summary>
        /// Variant without notes: the notes link and box are hidden, and no notes dialog follows
        /// installation.
        /// </summary>
        public FrmUpdate(string file, string _appName, Icon _icon, string _args, bool _restart) {
            this.InitializeComponent();
            this.Text = _appName + " Updating";
            this.Icon = _icon;
            icon = _icon;
            restart = _restart;
            args = _args;

            this.setFonts();

            // Hide notes
            UpdateNotesVisable = false;
            ShowNotesAfterInstall = false;

            // Start download
            startDownload(file);
        }

        public FrmUpdate(string file, string _appName, Icon _icon, string _args, bool _restart, string _updateNotes, bool updateNotesOpen, bool showNotesAfterInstall) {
            this.InitializeComponent();
            orginalSize = this.Size;
            this.Text = _appName + " Updating";
            this.Icon = _icon;
            icon = _icon;
            restart = _restart;
            args = _args;
            // Bare newlines become CRLF because a multiline TextBox only breaks lines on CRLF.
            updateNotes = _updateNotes != null ? _updateNotes.Replace("\n", "\r\n") : null;
            appName = _appName;
            ShowNotesAfterInstall = showNotesAfterInstall;

            this.setFonts();

            // Notes of zero or one character count as none: the panel is hidden and the
            // after-install notes dialog is turned off.
            if (updateNotes != null && updateNotes.Length > 1) {
                txtUpdateNotes.Text = updateNotes;

                if (updateNotesOpen) {
                    // Opens the notes panel at once. The handler ignores its arguments, so nulls
                    // are passed.
                    linkShowNotes_LinkClicked(null, null);
                }
            } else {
                ShowNotesAfterInstall = UpdateNotesVisable = false;
            }

            // Start download
            startDownload(file);
        }

        /// <summary>
        /// Any exception while building or assigning a font is swallowed, leaving the designer font
        /// on that control. The two groups are wrapped separately so that one failing does not skip
        /// the other.
        /// </summary>
        private void setFonts() {
            try {
                string font = "Verdana";

                lblLine1.Font = new Font(font, 12, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
                lblLine2.Font = new Font(font, 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                lblSize.Font = new Font(font, 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            } catch { }

            try {
                btnCancel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            } catch { }
        }

        /// <summary>
        /// Starts a file download
        /// </summary>
        /// <param name="file">Url to download</param>
        private void startDownload(string file) {
            try {
                // Get the file name
                string address = file.Split('?')[0];
                // The file name is the text after the last slash, with the query string removed
                // first: "dl/setup.exe?v=2" gives "setup.exe". With no slash, LastIndexOf returns
                // -1 and the whole address is kept.
                int indexOfFileName = address.LastIndexOf('/');
                string fileName = address.Substring(indexOfFileName + 1, (address.Length - indexOfFileName) - 1);

                // Download
                tempFile = Path.Combine(Path.GetTempPath(), fileName);

                using (client = new WebClient()) {
                    client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                    client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(client_DownloadFileCompleted);
                    // DownloadFileAsync returns at once, and the rest of the work happens in the
                    // two event handlers.
                    client.DownloadFileAsync(new Uri(file), tempFile);
                }
            } catch (Exception ex) {
                // A malformed URL or other setup failure is only reported in a message box. No
                // completion event follows, so the form stays open until the user closes it.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Formats a byte count with 1024-based units rounded to two decimals: 1536 gives "1.5 KB",
        /// 1572864 gives "1.5 MB" and 1023 gives "1023 Bytes", with the decimal separator following
        /// the current culture. Values below 1024 fall through to Bytes, including the -1 that
        /// WebClient reports for an unknown total.
        /// </summary>
        public static string ToFileSize(long source) {
            double dblBytes = Convert.ToDouble(source);

            if (dblBytes >= Math.Pow(1024, 3)) {
                return Math.Round((dblBytes / Math.Pow(1024, 3)), 2) + " GB";
            }

            if (dblBytes >= Math.Pow(1024, 2)) {
                return Math.Round((dblBytes / Math.Pow(1024, 2)), 2) + " MB";
            }

            if (dblBytes >= 1024) {
                return Math.Round(dblBytes / 1024, 2) + " KB";
            }

            return (dblBytes + " Bytes");
        }


        /// <summary>
        /// Update download progress bar
        /// </summary>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            // ProgressPercentage runs from 0 to 100, which matches the progress bar's default
            // range.
            progressBar1.Value = e.ProgressPercentage;
            lblSize.Text = ToFileSize(e.BytesReceived) + " / " + ToFileSize(e.TotalBytesToReceive) + " (" + e.ProgressPercentage + "%)";
        }

        /// <summary>
        /// Run downloaded file
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            // Do not run an incomplete or failed download
            if (e.Cancelled || e.Error != null) {
                try {
                    if (tempFile != null && File.Exists(tempFile)) {
                        File.Delete(tempFile);
                    }
                } catch { }

                // A cancelled download also carries an error ("request canceled"): not reported.
                if (e.Error != null && !e.Cancelled) {
                    MessageBox.Show(e.Error.Message);
                }

                this.DialogResult = DialogResult.Cancel;
                return;
            }

            // Update and restart
            progressBar1.Value = 100;
            lblSize.Text = "Updating files. This may take a few minutes.";
            System.Threading.Thread.Sleep(100);

            // Run update file
            using (Process p = new Process()) {
                // The handler waits here until the downloaded program exits, so the notes dialog
                // and the relaunch happen only after installation.
                p.StartInfo.FileName = tempFile;
                p.StartInfo.Arguments = args;
                p.Start();
                p.WaitForExit();
            }

            // Show update notes
            if (ShowNotesAfterInstall) {
                using (DataObject.FrmUpdateNotes frm = new DataObject.FrmUpdateNotes(appName, icon, updateNotes)) {
                    frm.ShowDialog();
                }
            }

            // Restart Application
            if (restart) {
                // Starts a new instance of the current executable. This code does not exit the
                // running process itself.
                lblSize.Text = "Restarting.";
                System.Threading.Thread.Sleep(1000);

                // Restart
                Process.Start(Application.ExecutablePath);

                // OK!
                this.DialogResult = DialogResult.OK;
            } else {
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Show update notes
        /// </summary>
        private void linkShowNotes_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // Toggles between the original size and a height of 416 pixels, which uncovers the
            // notes box lying below the initial client area. The link text is chosen from the new
            // state, so after opening it reads "Hide Update Notes".
            this.Size = UpdateNotesOpen ? orginalSize : new Size(orginalSize.Width, 416);
            linkShowNotes.Text = UpdateNotesOpen ? "Hide Update Notes" : "Show Update Notes";
        }

        public bool UpdateNotesVisable {
            get { return txtUpdateNotes.Visible; }
            set {
                txtUpdateNotes.Visible = value;
                linkShowNotes.Visible = value;
            }
        }

        public bool UpdateNotesOpen {
            get { return Size.Height != orginalSize.Height; }
        }

        /// <summary>
        /// Closing the window (Cancel or its close button) stops an unfinished download; its
        /// completion then deletes the partial file and runs nothing.
        /// </summary>
        private void FrmUpdate_FormClosing(object sender, FormClosingEventArgs e) {
            client.CancelAsync();
        }

        /// <summary>
        /// Relaunches the executable when restart is set, as the completion path does, then closes
        /// with OK.
        /// </summary>
        private void btnOKNotes_Click(object sender, EventArgs e) {
            // Restart Application
            if (restart) {
                // Restart
                Process.Start(Application.ExecutablePath);
            }

            this.DialogResult = DialogResult.OK;
        }

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The client area is 174 pixels high and the notes box starts at y 174, so the box stays
        /// out of view until the height grows. Cancel carries DialogResult.Cancel, so clicking it
        /// closes a modal form and triggers FormClosing, and the OK-notes button starts hidden.
        /// </summary>
        private void InitializeComponent() {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblLine1 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblLine2 = new System.Windows.Forms.Label();
            this.lblSize = new System.Windows.Forms.Label();
            this.txtUpdateNotes = new System.Windows.Forms.TextBox();
            this.linkShowNotes = new System.Windows.Forms.LinkLabel();
            this.btnOKNotes = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.ForeColor = System.Drawing.Color.ForestGreen;
            this.progressBar1.Location = new System.Drawing.Point(12, 81);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(376, 34);
            this.progressBar1.TabIndex = 0;
            // 
            // lblLine1
            // 
            this.lblLine1.AutoSize = true;
            this.lblLine1.BackColor = System.Drawing.Color.Transparent;
            this.lblLine1.ForeColor = System.Drawing.Color.ForestGreen;
            this.lblLine1.Location = new System.Drawing.Point(9, 18);
            this.lblLine1.Name = "lblLine1";
            this.lblLine1.Size = new System.Drawing.Size(140, 13);
            this.lblLine1.TabIndex = 1;
            this.lblLine1.Text = "DOWNLOADING UPDATE!";
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.DarkRed;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.Location = new System.Drawing.Point(304, 136);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(84, 30);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            // 
            // lblLine2
            // 
            this.lblLine2.AutoSize = true;
            this.lblLine2.BackColor = System.Drawing.Color.Transparent;
            this.lblLine2.Location = new System.Drawing.Point(9, 49);
            this.lblLine2.Name = "lblLine2";
            this.lblLine2.Size = new System.Drawing.Size(189, 13);
            this.lblLine2.TabIndex = 4;
            this.lblLine2.Text = "Please wait until the update is finished.";
            // 
            // lblSize
            // 
            this.lblSize.AutoSize = true;
            this.lblSize.BackColor = System.Drawing.Color.Transparent;
            this.lblSize.Location = new System.Drawing.Point(9, 118);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(111, 13);
            this.lblSize.TabIndex = 5;
            this.lblSize.Text = "Geting file information.";
            // 
            // txtUpdateNotes
            // 
            this.txtUpdateNotes.Location = new System.Drawing.Point(12, 174);
            this.txtUpdateNotes.Multiline = true;
            this.txtUpdateNotes.Name = "txtUpdateNotes";
            this.txtUpdateNotes.ReadOnly = true;
            this.txtUpdateNotes.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtUpdateNotes.Size = new System.Drawing.Size(376, 202);
            this.txtUpdateNotes.TabIndex = 10;
            // 
            // linkShowNotes
            // 
            this.linkShowNotes.AutoSize = true;
            this.linkShowNotes.Location = new System.Drawing.Point(46, 152);
            this.linkShowNotes.Name = "linkShowNotes";
            this.linkShowNotes.Size = new System.Drawing.Size(103, 13);
            this.linkShowNotes.TabIndex = 9;
            this.linkShowNotes.TabStop = true;
            this.linkShowNotes.Text = "Show Update Notes";
            this.linkShowNotes.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkShowNotes_LinkClicked);
            // 
            // btnOKNotes
            // 
            this.btnOKNotes.BackColor = System.Drawing.Color.ForestGreen;
            this.btnOKNotes.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOKNotes.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnOKNotes.ForeColor = System.Drawing.Color.White;
            this.btnOKNotes.Location = new System.Drawing.Point(304, 70);
            this.btnOKNotes.Name = "btnOKNotes";
            this.btnOKNotes.Size = new System.Drawing.Size(84, 30);
            this.btnOKNotes.TabIndex = 11;
            this.btnOKNotes.Text = "OK";
            this.btnOKNotes.UseVisualStyleBackColor = false;
            this.btnOKNotes.Visible = false;
            this.btnOKNotes.Click += new System.EventHandler(this.btnOKNotes_Click);
            // 
            // FrmUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(400, 174);
            this.Controls.Add(this.btnOKNotes);
            this.Controls.Add(this.txtUpdateNotes);
            this.Controls.Add(this.linkShowNotes);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.lblLine2);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblLine1);
            this.Controls.Add(this.progressBar1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FrmUpdate";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmUpdate_FormClosing);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

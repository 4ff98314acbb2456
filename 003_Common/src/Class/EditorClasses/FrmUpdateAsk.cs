/*
 * Asks the user whether to install an update, showing a title, message and icon with Yes and No
 * buttons, plus an optional expandable block of update notes. The static Show overloads create the
 * form, show it modally, dispose it and return its result: Yes, No, or Cancel when it is closed
 * from the title bar. The notes are revealed by growing the form's height, and UpdateNotesOpen
 * compares that height with the size saved after setup.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Common.Class.EditorClasses {
    public class FrmUpdateAsk : Form {
        Size orginalSize;
        private IContainer components;
        TextBox txtMessage;
        Button btnNo;
        Button btnYes;
        LinkLabel linkShowNotes;
        TextBox txtUpdateNotes;

        /// <summary>
        /// Without notes, both the link and the notes box are hidden.
        /// </summary>
        public FrmUpdateAsk(string title, string message, Icon icon) {
            this.InitializeComponent();
            this.setFonts();
            orginalSize = this.Size;

            this.Text = title;
            txtMessage.Text = message;
            this.Icon = icon;

            // Hide notes
            UpdateNotesVisable = false;
        }

        public FrmUpdateAsk(string title, string message, Icon icon, string updateNotes) {
            this.InitializeComponent();
            this.setFonts();
            orginalSize = this.Size;

            this.Text = title;
            txtMessage.Text = message;
            this.Icon = icon;

            // Notes shorter than two characters hide the link and box. Otherwise bare newlines are
            // turned into CRLF so the multiline box breaks lines.
            if (updateNotes != null && updateNotes.Length > 1) {
                txtUpdateNotes.Text = updateNotes.Replace("\n", "\r\n");
            } else {
                UpdateNotesVisable = false;
            }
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
        /// Any exception while creating or assigning a font is swallowed, leaving the designer font
        /// in place.
        /// </summary>
        private void setFonts() {
            try {
                txtMessage.Font = new Font("Verdana", 12, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            } catch { }

            try {
                btnNo.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
                btnYes.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            } catch { }
        }

        /// <summary>
        /// The using block disposes the form once ShowDialog returns, so callers get only the
        /// DialogResult.
        /// </summary>
        public static DialogResult Show(string title, string message, Icon icon) {
            using (FrmUpdateAsk frm = new FrmUpdateAsk(title, message, icon)) {
                return frm.ShowDialog();
            }
        }

        public static DialogResult Show(string title, string message, Icon icon, string updateNotes) {
            using (FrmUpdateAsk frm = new FrmUpdateAsk(title, message, icon, updateNotes)) {
                return frm.ShowDialog();
            }
        }

        /// <summary>
        /// Show update notes
        /// </summary>
        private void linkShowNotes_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // Switches between the saved size and a height of 396 pixels, which brings the notes
            // box at y 143 into view. The link then reads "Hide Update Notes" while the panel is
            // open.
            this.Size = UpdateNotesOpen ? orginalSize : new Size(orginalSize.Width, 396);
            linkShowNotes.Text = UpdateNotesOpen ? "Hide Update Notes" : "Show Update Notes";
        }

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Both buttons set DialogResult directly, so pressing either closes the modal form with
        /// Yes or No without a click handler. The client area is 142 pixels high, which keeps the
        /// notes box just below view.
        /// </summary>
        private void InitializeComponent() {
            this.txtMessage = new System.Windows.Forms.TextBox();
            this.btnNo = new System.Windows.Forms.Button();
            this.btnYes = new System.Windows.Forms.Button();
            this.linkShowNotes = new System.Windows.Forms.LinkLabel();
            this.txtUpdateNotes = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtMessage
            // 
            this.txtMessage.BackColor = System.Drawing.Color.White;
            this.txtMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtMessage.Location = new System.Drawing.Point(12, 12);
            this.txtMessage.Multiline = true;
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.ReadOnly = true;
            this.txtMessage.Size = new System.Drawing.Size(376, 76);
            this.txtMessage.TabIndex = 6;
            this.txtMessage.TabStop = false;
            this.txtMessage.Text = "Msg";
            this.txtMessage.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btnNo
            // 
            this.btnNo.BackColor = System.Drawing.Color.DarkRed;
            this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnNo.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNo.ForeColor = System.Drawing.Color.White;
            this.btnNo.Location = new System.Drawing.Point(304, 102);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(84, 30);
            this.btnNo.TabIndex = 1;
            this.btnNo.Text = "No";
            this.btnNo.UseVisualStyleBackColor = false;
            // 
            // btnYes
            // 
            this.btnYes.BackColor = System.Drawing.Color.Green;
            this.btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnYes.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnYes.ForeColor = System.Drawing.Color.White;
            this.btnYes.Location = new System.Drawing.Point(214, 102);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(84, 30);
            this.btnYes.TabIndex = 0;
            this.btnYes.Text = "Yes";
            this.btnYes.UseVisualStyleBackColor = false;
            // 
            // linkShowNotes
            // 
            this.linkShowNotes.AutoSize = true;
            this.linkShowNotes.Location = new System.Drawing.Point(44, 119);
            this.linkShowNotes.Name = "linkShowNotes";
            this.linkShowNotes.Size = new System.Drawing.Size(103, 13);
            this.linkShowNotes.TabIndex = 7;
            this.linkShowNotes.TabStop = true;
            this.linkShowNotes.Text = "Show Update Notes";
            this.linkShowNotes.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkShowNotes_LinkClicked);
            // 
            // txtUpdateNotes
            // 
            this.txtUpdateNotes.Location = new System.Drawing.Point(12, 143);
            this.txtUpdateNotes.Multiline = true;
            this.txtUpdateNotes.Name = "txtUpdateNotes";
            this.txtUpdateNotes.ReadOnly = true;
            this.txtUpdateNotes.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtUpdateNotes.Size = new System.Drawing.Size(376, 202);
            this.txtUpdateNotes.TabIndex = 8;
            // 
            // FrmUpdateAsk
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(400, 142);
            this.Controls.Add(this.txtUpdateNotes);
            this.Controls.Add(this.linkShowNotes);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.txtMessage);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmUpdateAsk";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }

}

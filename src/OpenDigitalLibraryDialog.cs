/*
 * A dialog that shows the protocol, host, port and context of a Fedora connection in read-only
 * boxes filled by the caller, and collects a user name, a password and whether to remember them.
 * The caller sets the properties, shows the dialog and, on OK, reads them back. OK and Annulla
 * close it through their DialogResult, and Enter and Esc trigger them.
 */
using System;
using System.Windows.Forms;

namespace AVIndexer
{
    /// <summary>
    /// Asks the user name and password of a Fedora library; the address is shown, not edited.
    /// </summary>
    public class OpenDigitalLibraryDialog : Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbProtocol;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbHost;
        private System.Windows.Forms.Label label3;
        private AVIndexer.Controls.IntTextBox tbPort;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbContext;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbUserName;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.CheckBox cbRememberCredential;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;

        public OpenDigitalLibraryDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The four address boxes are read-only and left out of the tab order, so Tab moves only
        /// among the user name, password, check box and buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.tbProtocol = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbHost = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbPort = new AVIndexer.Controls.IntTextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbContext = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbUserName = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.cbRememberCredential = new System.Windows.Forms.CheckBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 15);
            this.label1.Text = "Protocollo";
            // 
            // tbProtocol
            // 
            this.tbProtocol.Location = new System.Drawing.Point(100, 12);
            this.tbProtocol.ReadOnly = true;
            this.tbProtocol.Size = new System.Drawing.Size(240, 20);
            this.tbProtocol.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 42);
            this.label2.Text = "Host";
            // 
            // tbHost
            // 
            this.tbHost.Location = new System.Drawing.Point(100, 39);
            this.tbHost.ReadOnly = true;
            this.tbHost.Size = new System.Drawing.Size(240, 20);
            this.tbHost.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 69);
            this.label3.Text = "Porta";
            // 
            // tbPort
            // 
            this.tbPort.Location = new System.Drawing.Point(100, 66);
            this.tbPort.ReadOnly = true;
            this.tbPort.Size = new System.Drawing.Size(240, 20);
            this.tbPort.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(10, 96);
            this.label4.Text = "Contesto";
            // 
            // tbContext
            // 
            this.tbContext.Location = new System.Drawing.Point(100, 93);
            this.tbContext.ReadOnly = true;
            this.tbContext.Size = new System.Drawing.Size(240, 20);
            this.tbContext.TabStop = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(10, 123);
            this.label5.Text = "Utente";
            // 
            // tbUserName
            // 
            this.tbUserName.Location = new System.Drawing.Point(100, 120);
            this.tbUserName.Size = new System.Drawing.Size(240, 20);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(10, 150);
            this.label6.Text = "Password";
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(100, 147);
            this.tbPassword.Size = new System.Drawing.Size(240, 20);
            this.tbPassword.UseSystemPasswordChar = true;
            // 
            // cbRememberCredential
            // 
            this.cbRememberCredential.AutoSize = true;
            this.cbRememberCredential.Location = new System.Drawing.Point(100, 178);
            this.cbRememberCredential.Text = "Ricorda le credenziali";
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(184, 210);
            this.btnOk.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(265, 210);
            this.btnCancel.Text = "Annulla";
            // 
            // OpenDigitalLibraryDialog
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(352, 245);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbProtocol);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbHost);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tbPort);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.tbContext);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.tbUserName);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.cbRememberCredential);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Apri archivio Fedora";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public string Protocol
        {
            get { return tbProtocol.Text; }
            set { tbProtocol.Text = value; }
        }

        public string Host
        {
            get { return tbHost.Text; }
            set { tbHost.Text = value; }
        }

        public uint Port
        {
            // An empty box reads as 0; any other text goes through uint.Parse, which throws on
            // text that is not a whole number in range.
            get { return tbPort.Text.Length > 0 ? uint.Parse(tbPort.Text) : 0; }
            set { tbPort.Text = value.ToString(); }
        }

        public string Context
        {
            get { return tbContext.Text; }
            set { tbContext.Text = value; }
        }

        public string UserName
        {
            get { return tbUserName.Text; }
            set { tbUserName.Text = value; }
        }

        public string Password
        {
            get { return tbPassword.Text; }
            set { tbPassword.Text = value; }
        }

        public bool RememberCredential
        {
            get { return cbRememberCredential.Checked; }
            set { cbRememberCredential.Checked = value; }
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;
using AVIndexer.Controls;

namespace AVIndexer
{
    /// <summary>
    /// Asks the user name and password of a Fedora library; the address is shown, not edited.
    /// </summary>
    public class OpenDigitalLibraryDialog : Form
    {
        private TextBox tbProtocol;
        private TextBox tbHost;
        private IntTextBox tbPort;
        private TextBox tbContext;
        private TextBox tbUserName;
        private TextBox tbPassword;
        private CheckBox cbRememberCredential;

        public OpenDigitalLibraryDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            tbProtocol = new TextBox { ReadOnly = true, TabStop = false };
            tbHost = new TextBox { ReadOnly = true, TabStop = false };
            tbPort = new IntTextBox { ReadOnly = true, TabStop = false };
            tbContext = new TextBox { ReadOnly = true, TabStop = false };
            tbUserName = new TextBox();
            tbPassword = new TextBox { UseSystemPasswordChar = true };
            cbRememberCredential = new CheckBox { Text = "Ricorda le credenziali", AutoSize = true, Location = new Point(100, 178) };
            string[] labels = { "Protocollo", "Host", "Porta", "Contesto", "Utente", "Password" };
            TextBox[] boxes = { tbProtocol, tbHost, tbPort, tbContext, tbUserName, tbPassword };
            for (int i = 0; i < boxes.Length; i++)
            {
                Controls.Add(new Label { Text = labels[i], AutoSize = true, Location = new Point(10, 15 + 27 * i) });
                boxes[i].Location = new Point(100, 12 + 27 * i);
                boxes[i].Width = 240;
                Controls.Add(boxes[i]);
            }
            Button btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(184, 210) };
            Button btnCancel = new Button { Text = "Annulla", DialogResult = DialogResult.Cancel, Location = new Point(265, 210) };
            Controls.Add(cbRememberCredential);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(352, 245);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Apri archivio Fedora";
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

/*
 * Builds a fixed-size modal form that reads one or several lines of text, optionally with a type
 * from a drop-down, or picks one object from a list. The caller configures it through Prompt,
 * Value, Multiline, SetTypes or SetItems before showing it. After the form closes with OK, the
 * caller reads Value, TypeIndex or SelectedItem. Multiline, SetTypes and SetItems each set the
 * client size, so the last one called decides the height.
 */
namespace AVIndexer.Dialogs
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;


    /// <summary>
    /// A small dialog with OK and Annulla: a text under its prompt, with a type to choose when
    /// SetTypes is called, or else a list to pick one item of when SetItems is called.
    /// </summary>
    public class InputDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbText;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbType;
        private System.Windows.Forms.ListBox lbItems;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// OK and Annulla are anchored bottom-right, so each later ClientSize change moves them
        /// down with the bottom edge and keeps them below the controls that were made visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.tbText = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbType = new System.Windows.Forms.ComboBox();
            this.lbItems = new System.Windows.Forms.ListBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 10);
            this.label1.Text = "Nome";
            // 
            // tbText
            // 
            this.tbText.Location = new System.Drawing.Point(10, 30);
            this.tbText.Size = new System.Drawing.Size(340, 20);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 63);
            this.label2.Text = "Tipo";
            this.label2.Visible = false;
            // 
            // cbType
            // 
            this.cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbType.Location = new System.Drawing.Point(60, 60);
            this.cbType.Size = new System.Drawing.Size(290, 21);
            this.cbType.Visible = false;
            // 
            // lbItems
            // 
            this.lbItems.Location = new System.Drawing.Point(10, 10);
            this.lbItems.Size = new System.Drawing.Size(340, 340);
            this.lbItems.Visible = false;
            this.lbItems.DoubleClick += new System.EventHandler(this.lbItems_DoubleClick);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(194, 58);
            this.btnOk.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(275, 58);
            this.btnCancel.Text = "Annulla";
            // 
            // InputDialog
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(360, 90);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbText);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbType);
            this.Controls.Add(this.lbItems);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public InputDialog()
        {
            InitializeComponent();
        }

        public string Prompt
        {
            get { return label1.Text; }
            set { label1.Text = value; }
        }

        public string Value
        {
            get { return tbText.Text; }
            set { tbText.Text = value; }
        }

        /// <summary>
        /// A text of several lines, where Enter makes a new line rather than pressing OK.
        /// </summary>
        public bool Multiline
        {
            get { return tbText.Multiline; }
            set
            {
                tbText.Multiline = value;
                // The 160-pixel client height leaves room under the 90-pixel text box (from y 30
                // to 120) for the anchored buttons.
                tbText.Height = value ? 90 : 20;
                AcceptButton = value ? null : btnOk;
                ClientSize = new Size(360, value ? 160 : 90);
            }
        }

        /// <summary>
        /// The index of the chosen type; 0 when no types were given.
        /// </summary>
        public int TypeIndex
        {
            // An empty combo box reports SelectedIndex -1, which Math.Max turns into 0. For
            // example, with three types and the second chosen, this returns 1.
            get { return Math.Max(cbType.SelectedIndex, 0); }
        }

        public object SelectedItem
        {
            get { return lbItems.SelectedItem; }
        }

        /// <summary>
        /// Shows the types below the text, the first one chosen.
        /// </summary>
        public void SetTypes(string[] types)
        {
            // The types array needs at least one entry, because setting SelectedIndex to 0 on an
            // empty combo box throws ArgumentOutOfRangeException.
            cbType.Items.AddRange(types);
            cbType.SelectedIndex = 0;
            label2.Visible = true;
            cbType.Visible = true;
            ClientSize = new Size(360, 120);
        }

        /// <summary>
        /// Shows the list, shown by their ToString, in place of the text.
        /// </summary>
        public void SetItems(object[] items)
        {
            lbItems.Items.AddRange(items);
            // The prompt and text box are hidden because the list box takes their place at 10,10.
            label1.Visible = false;
            tbText.Visible = false;
            lbItems.Visible = true;
            // The 400-pixel height fits the 340-pixel list starting at y 10, with the anchored
            // buttons below it.
            ClientSize = new Size(360, 400);
        }

        private void lbItems_DoubleClick(object sender, System.EventArgs e)
        {
            // A double-click on empty space leaves the dialog open. On an item, setting
            // DialogResult closes the modal dialog just as OK would.
            if (lbItems.SelectedItem != null)
                this.DialogResult = DialogResult.OK;
        }
    }
}

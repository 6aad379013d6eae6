/*
 * Collects the fields for a new collection in a modal form and hands them back through text
 * properties, a Preview image and the Models list. Repository should be set before showing the
 * form. On Load its model list fills the checklist, and its type decides whether the id is checked
 * as a Fedora PID. Each of the six text boxes reruns the OK check on every edit. The preview
 * starts as a blank white image until a file is picked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace AVIndexer.Dialogs {
  /// <summary>
  /// Asks what a new collection needs: id (empty lets the library choose), label, preview image,
  /// titles and descriptions in Italian and English, and the content models (from Repository)
  /// its objects may have.
  /// </summary>
  public class NewCollectionDialog : Form {
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox tbId;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox tbLabel;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TextBox tbTitleIt;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.TextBox tbTitleEn;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox tbDescriptionIt;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.TextBox tbDescriptionEn;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.CheckedListBox clbModels;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.PictureBox pbPreview;
    private System.Windows.Forms.Button btnPreview;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;
    private Image _preview;

    public IAVRepository Repository;

    public NewCollectionDialog() {
      InitializeComponent();
      // A blank JPEG, so that the PREVIEW datastream can always be written.
      Bitmap blank = new Bitmap(96, 72);
      using (Graphics g = Graphics.FromImage(blank)) {
        g.Clear(Color.White);
      }
      // The stream stays open because an Image read with Image.FromStream needs its stream for as
      // long as the image is used.
      MemoryStream stream = new MemoryStream();
      blank.Save(stream, ImageFormat.Jpeg);
      Preview = Image.FromStream(stream);
    }

    private void InitializeComponent() {
      this.label1 = new System.Windows.Forms.Label();
      this.tbId = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.tbLabel = new System.Windows.Forms.TextBox();
      this.label3 = new System.Windows.Forms.Label();
      this.tbTitleIt = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.tbTitleEn = new System.Windows.Forms.TextBox();
      this.label5 = new System.Windows.Forms.Label();
      this.tbDescriptionIt = new System.Windows.Forms.TextBox();
      this.label6 = new System.Windows.Forms.Label();
      this.tbDescriptionEn = new System.Windows.Forms.TextBox();
      this.label7 = new System.Windows.Forms.Label();
      this.clbModels = new System.Windows.Forms.CheckedListBox();
      this.label8 = new System.Windows.Forms.Label();
      this.pbPreview = new System.Windows.Forms.PictureBox();
      this.btnPreview = new System.Windows.Forms.Button();
      this.btnOk = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(10, 15);
      this.label1.Text = "ID";
      // 
      // tbId
      // 
      this.tbId.Location = new System.Drawing.Point(110, 12);
      this.tbId.Size = new System.Drawing.Size(300, 20);
      this.tbId.TextChanged += new System.EventHandler(this.tb_TextChanged);
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(10, 42);
      this.label2.Text = "Etichetta";
      // 
      // tbLabel
      // 
      this.tbLabel.Location = new System.Drawing.Point(110, 39);
      this.tbLabel.Size = new System.Drawing.Size(300, 20);
      this.tbLabel.TextChanged += new System.EventHandler(this.tb_TextChanged);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(10, 69);
      this.label3.Text = "Titolo (it)";
      // 
      // tbTitleIt
      // 
      this.tbTitleIt.Location = new System.Drawing.Point(110, 66);
      this.tbTitleIt.Size = new System.Drawing.Size(300, 20);
      this.tbTitleIt.TextChanged += new System.EventHandler(this.tb_TextChanged);
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(10, 96);
      this.label4.Text = "Titolo (en)";
      // 
      // tbTitleEn
      // 
      this.tbTitleEn.Location = new System.Drawing.Point(110, 93);
      this.tbTitleEn.Size = new System.Drawing.Size(300, 20);
      this.tbTitleEn.TextChanged += new System.EventHandler(this.tb_TextChanged);
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(10, 123);
      this.label5.Text = "Descrizione (it)";
      // 
      // tbDescriptionIt
      // 
      this.tbDescriptionIt.Location = new System.Drawing.Point(110, 120);
      this.tbDescriptionIt.Multiline = true;
      this.tbDescriptionIt.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.tbDescriptionIt.Size = new System.Drawing.Size(300, 40);
      this.tbDescriptionIt.TextChanged += new System.EventHandler(this.tb_TextChanged);
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(10, 170);
      this.label6.Text = "Descrizione (en)";
      // 
      // tbDescriptionEn
      // 
      this.tbDescriptionEn.Location = new System.Drawing.Point(110, 167);
      this.tbDescriptionEn.Multiline = true;
      this.tbDescriptionEn.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.tbDescriptionEn.Size = new System.Drawing.Size(300, 40);
      this.tbDescriptionEn.TextChanged += new System.EventHandler(this.tb_TextChanged);
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(10, 217);
      this.label7.Text = "Modelli";
      // 
      // clbModels
      // 
      this.clbModels.CheckOnClick = true;
      this.clbModels.Location = new System.Drawing.Point(110, 214);
      this.clbModels.Size = new System.Drawing.Size(300, 70);
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Location = new System.Drawing.Point(10, 294);
      this.label8.Text = "Anteprima";
      // 
      // pbPreview
      // 
      this.pbPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.pbPreview.Location = new System.Drawing.Point(110, 291);
      this.pbPreview.Size = new System.Drawing.Size(96, 72);
      this.pbPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      // 
      // btnPreview
      // 
      this.btnPreview.Location = new System.Drawing.Point(215, 291);
      this.btnPreview.Text = "Sfoglia...";
      this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
      // 
      // btnOk
      // 
      this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOk.Enabled = false;
      this.btnOk.Location = new System.Drawing.Point(254, 373);
      this.btnOk.Text = "OK";
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(335, 373);
      this.btnCancel.Text = "Annulla";
      // 
      // NewCollectionDialog
      // 
      this.AcceptButton = this.btnOk;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(422, 408);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.tbId);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.tbLabel);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.tbTitleIt);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.tbTitleEn);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.tbDescriptionIt);
      this.Controls.Add(this.label6);
      this.Controls.Add(this.tbDescriptionEn);
      this.Controls.Add(this.label7);
      this.Controls.Add(this.clbModels);
      this.Controls.Add(this.label8);
      this.Controls.Add(this.pbPreview);
      this.Controls.Add(this.btnPreview);
      this.Controls.Add(this.btnOk);
      this.Controls.Add(this.btnCancel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Nuova collezione";
      this.Load += new System.EventHandler(this.NewCollectionDialog_Load);
      ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    public string Id {
      // The id is trimmed, so one made only of spaces counts as empty and still enables OK.
      get { return tbId.Text.Trim(); }
      set { tbId.Text = value; }
    }

    public string Label {
      get { return tbLabel.Text.Trim(); }
      set { tbLabel.Text = value; }
    }

    /// <summary>
    /// Titles and descriptions come back untrimmed, unlike Id and Label.
    /// </summary>
    public string TitleIt {
      get { return tbTitleIt.Text; }
      set { tbTitleIt.Text = value; }
    }

    public string TitleEn {
      get { return tbTitleEn.Text; }
      set { tbTitleEn.Text = value; }
    }

    public string DescriptionIt {
      get { return tbDescriptionIt.Text; }
      set { tbDescriptionIt.Text = value; }
    }

    public string DescriptionEn {
      get { return tbDescriptionEn.Text; }
      set { tbDescriptionEn.Text = value; }
    }

    public Image Preview {
      get { return _preview; }
      set {
        _preview = value;
        pbPreview.Image = value;
      }
    }

    /// <summary>
    /// The PIDs of the checked content models.
    /// </summary>
    public List<string> Models {
      get {
        List<string> models = new List<string>();
        // CheckedItems holds the IAVModel objects added on Load, so each one is cast back to read
        // its Id.
        foreach (IAVModel model in clbModels.CheckedItems) {
          models.Add(model.Id);
        }
        return models;
      }
    }

    /// <summary>
    /// OK needs a label and an id that is empty or, for Fedora, a valid PID.
    /// </summary>
    private void UpdateUI() {
      // With any repository other than a FedoraRepository, or with none, a non-empty id is
      // accepted as typed. For example, Label "Film" with Id "" enables OK, while a Label of "  "
      // trims to empty and keeps OK off.
      bool isValidId = Id.Length == 0 || !(Repository is FedoraRepository) || FedoraRepository.IsValidPID(Id);
      btnOk.Enabled = isValidId && Label.Length > 0;
    }

    private void tb_TextChanged(object sender, EventArgs e) {
      UpdateUI();
    }

    private void NewCollectionDialog_Load(object sender, EventArgs e) {
      // With no Repository the checklist stays empty, so Models returns an empty list.
      if (Repository != null) {
        foreach (IAVModel model in Repository.GetModelList()) {
          clbModels.Items.Add(model);
        }
      }
      // The check runs again here because values set through the properties before showing may
      // have been checked before Repository was assigned.
      UpdateUI();
    }

    private void btnPreview_Click(object sender, EventArgs e) {
      OpenFileDialog dlg = new OpenFileDialog();
      dlg.Filter = "Immagini JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|Tutti i file (*.*)|*.*";
      if (dlg.ShowDialog(this) == DialogResult.OK) {
        try {
          // If the file can't be read as an image, the earlier preview stays and the error is
          // shown instead.
          Preview = Image.FromFile(dlg.FileName);
        }
        catch (Exception ex) {
          MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }
  }
}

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
    private TextBox tbId;
    private TextBox tbLabel;
    private TextBox tbTitleIt;
    private TextBox tbTitleEn;
    private TextBox tbDescriptionIt;
    private TextBox tbDescriptionEn;
    private PictureBox pbPreview;
    private CheckedListBox clbModels;
    private Button btnOk;
    private Image _preview;

    public IAVRepository Repository;

    public NewCollectionDialog() {
      InitializeComponent();
      // A blank JPEG, so that the PREVIEW datastream can always be written.
      Bitmap blank = new Bitmap(96, 72);
      using (Graphics g = Graphics.FromImage(blank)) {
        g.Clear(Color.White);
      }
      MemoryStream stream = new MemoryStream();
      blank.Save(stream, ImageFormat.Jpeg);
      Preview = Image.FromStream(stream);
    }

    private void InitializeComponent() {
      tbId = new TextBox();
      tbLabel = new TextBox();
      tbTitleIt = new TextBox();
      tbTitleEn = new TextBox();
      tbDescriptionIt = new TextBox { Multiline = true, Height = 40, ScrollBars = ScrollBars.Vertical };
      tbDescriptionEn = new TextBox { Multiline = true, Height = 40, ScrollBars = ScrollBars.Vertical };
      string[] labels = { "ID", "Etichetta", "Titolo (it)", "Titolo (en)", "Descrizione (it)", "Descrizione (en)" };
      TextBox[] boxes = { tbId, tbLabel, tbTitleIt, tbTitleEn, tbDescriptionIt, tbDescriptionEn };
      int y = 12;
      for (int i = 0; i < boxes.Length; i++) {
        Controls.Add(new Label { Text = labels[i], AutoSize = true, Location = new Point(10, y + 3) });
        boxes[i].Location = new Point(110, y);
        boxes[i].Width = 300;
        boxes[i].TextChanged += delegate { UpdateUI(); };
        Controls.Add(boxes[i]);
        y += boxes[i].Height + 7;
      }
      Controls.Add(new Label { Text = "Modelli", AutoSize = true, Location = new Point(10, y + 3) });
      clbModels = new CheckedListBox { Location = new Point(110, y), Size = new Size(300, 70), CheckOnClick = true };
      Controls.Add(clbModels);
      y += 77;
      Controls.Add(new Label { Text = "Anteprima", AutoSize = true, Location = new Point(10, y + 3) });
      pbPreview = new PictureBox { Location = new Point(110, y), Size = new Size(96, 72), BorderStyle = BorderStyle.FixedSingle, SizeMode = PictureBoxSizeMode.Zoom };
      Button btnPreview = new Button { Text = "Sfoglia...", Location = new Point(215, y) };
      btnPreview.Click += new EventHandler(btnPreview_Click);
      Controls.Add(pbPreview);
      Controls.Add(btnPreview);
      y += 82;
      btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(254, y), Enabled = false };
      Button btnCancel = new Button { Text = "Annulla", DialogResult = DialogResult.Cancel, Location = new Point(335, y) };
      Controls.Add(btnOk);
      Controls.Add(btnCancel);
      AcceptButton = btnOk;
      CancelButton = btnCancel;
      ClientSize = new Size(422, y + 35);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Nuova collezione";
      Load += new EventHandler(NewCollectionDialog_Load);
    }

    public string Id { get { return tbId.Text.Trim(); } set { tbId.Text = value; } }

    public string Label { get { return tbLabel.Text.Trim(); } set { tbLabel.Text = value; } }

    public string TitleIt { get { return tbTitleIt.Text; } set { tbTitleIt.Text = value; } }

    public string TitleEn { get { return tbTitleEn.Text; } set { tbTitleEn.Text = value; } }

    public string DescriptionIt { get { return tbDescriptionIt.Text; } set { tbDescriptionIt.Text = value; } }

    public string DescriptionEn { get { return tbDescriptionEn.Text; } set { tbDescriptionEn.Text = value; } }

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
      bool isValidId = Id.Length == 0 || !(Repository is FedoraRepository) || FedoraRepository.IsValidPID(Id);
      btnOk.Enabled = isValidId && Label.Length > 0;
    }

    private void NewCollectionDialog_Load(object sender, EventArgs e) {
      if (Repository != null) {
        foreach (IAVModel model in Repository.GetModelList()) {
          clbModels.Items.Add(model);
        }
      }
      UpdateUI();
    }

    private void btnPreview_Click(object sender, EventArgs e) {
      OpenFileDialog dlg = new OpenFileDialog();
      dlg.Filter = "Immagini JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|Tutti i file (*.*)|*.*";
      if (dlg.ShowDialog(this) == DialogResult.OK) {
        try {
          Preview = Image.FromFile(dlg.FileName);
        }
        catch (Exception ex) {
          MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }
  }
}

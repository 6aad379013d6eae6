/*
 * Dialog that collects what is needed to create a digital object: an archive (a folder or a
 * FedoraRepository reached over HTTP or HTTPS), an ID, a label, a content model and a target
 * collection. The archive either comes from the caller through Repository, which locks the archive
 * controls, or is opened here with the Open button, which builds the repository, fills the
 * content-model list and loads collections into the tree. Every input change calls UpdateUI, which
 * enables OK only when the fields form a valid combination for the selected type. On OK the
 * choices are copied into public members for the caller to read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

namespace AVIndexer.Dialogs {
  public class NewDigitalObjectDialog : Form {

    private System.ComponentModel.IContainer components;
    private ComboBox cbType;
    private Button btnBrowse;
    private GroupBox groupBox1;
    private Label label2;
    private ComboBox cbURL;
    private Button btnOpen;
    private Label label1;
    private Label label3;
    private Button btnCancel;
    private Button btnOk;
    private FolderBrowserDialog folderBrowserDialog1;
    private NodeIcon nodeIcon1;
    private NodeTextBox nodeTextBox1;
    private Label label4;
    private TextBox tbPID;
    private TextBox tbLabel;
    private Label label5;
    private ComboBox cbContentModel;
    private Label label6;
    /// <summary>
    /// Static, so URIs opened successfully in one instance stay for the whole process and are
    /// offered in the URL drop-down of every later instance at Load.
    /// </summary>
    private static List<Uri> _mostRecentlyUsedUriList = new List<Uri>();
    private IAVRepository _repository;
    private DigitalLibraryTreeModel _model;
    private TreeViewAdv tvCollections;
    private NodeTextBox nodeTextBox2;
    private NodeTextBox nodeTextBox3;
    private TreeColumn treeColumnPID;
    private TreeColumn treeColumnLabel;
    private Button btnNewCollection;
    /// <summary>
    /// Type to select at Load; until then the type box is empty, so setters can only store it here.
    /// </summary>
    private string _digitalLibraryType = FileSystemRepository.Label;
    /// <summary>
    /// URL to show at Load, kept for the same reason as the type.
    /// </summary>
    private System.Uri _url;
    /// <summary>
    /// Result: PID of the collection selected in the tree, or null if none was selected.
    /// </summary>
    public string Collection;
    /// <summary>
    /// Result: Id of the selected content model, or null if none was selected when OK was pressed.
    /// </summary>
    public string ContentModel = "";
    /// <summary>
    /// Basic-auth credentials looked up before prompting; the caller can pass in a cache so
    /// remembered logins carry over between dialogs.
    /// </summary>
    public System.Net.CredentialCache CredentialCache;

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    private void InitializeComponent() {
      cbType = new ComboBox();
      btnBrowse = new Button();
      groupBox1 = new GroupBox();
      label2 = new Label();
      cbURL = new ComboBox();
      btnOpen = new Button();
      label1 = new Label();
      label3 = new Label();
      btnCancel = new Button();
      btnOk = new Button();
      folderBrowserDialog1 = new FolderBrowserDialog();
      nodeIcon1 = new NodeIcon();
      treeColumnPID = new TreeColumn();
      nodeTextBox1 = new NodeTextBox();
      label4 = new Label();
      tbPID = new TextBox();
      tbLabel = new TextBox();
      label5 = new Label();
      cbContentModel = new ComboBox();
      label6 = new Label();
      tvCollections = new TreeViewAdv();
      treeColumnLabel = new TreeColumn();
      nodeTextBox2 = new NodeTextBox();
      nodeTextBox3 = new NodeTextBox();
      btnNewCollection = new Button();
      groupBox1.SuspendLayout();
      SuspendLayout();
      // 
      // cbType
      // 
      cbType.DropDownStyle = ComboBoxStyle.DropDownList;
      cbType.FormattingEnabled = true;
      cbType.Location = new System.Drawing.Point(41, 19);
      cbType.Name = "cbType";
      cbType.Size = new System.Drawing.Size(172, 21);
      cbType.TabIndex = 1;
      cbType.SelectedIndexChanged += new System.EventHandler(cbType_SelectedIndexChanged);
      // 
      // btnBrowse
      // 
      btnBrowse.Location = new System.Drawing.Point(453, 45);
      btnBrowse.Name = "btnBrowse";
      btnBrowse.Size = new System.Drawing.Size(75, 23);
      btnBrowse.TabIndex = 3;
      btnBrowse.Text = "Sfoglia...";
      btnBrowse.UseVisualStyleBackColor = true;
      btnBrowse.Click += new System.EventHandler(btnBrowse_Click);
      // 
      // groupBox1
      // 
      groupBox1.Controls.Add(cbType);
      groupBox1.Controls.Add(btnBrowse);
      groupBox1.Controls.Add(label2);
      groupBox1.Controls.Add(cbURL);
      groupBox1.Controls.Add(btnOpen);
      groupBox1.Controls.Add(label1);
      groupBox1.Location = new System.Drawing.Point(12, 12);
      groupBox1.Name = "groupBox1";
      groupBox1.Size = new System.Drawing.Size(534, 103);
      groupBox1.TabIndex = 14;
      groupBox1.TabStop = false;
      groupBox1.Text = "Archivio";
      // 
      // label2
      // 
      label2.AutoSize = true;
      label2.Location = new System.Drawing.Point(6, 22);
      label2.Name = "label2";
      label2.Size = new System.Drawing.Size(28, 13);
      label2.TabIndex = 6;
      label2.Text = "Tipo";
      // 
      // cbURL
      // 
      cbURL.FormattingEnabled = true;
      cbURL.Location = new System.Drawing.Point(41, 46);
      cbURL.Name = "cbURL";
      cbURL.Size = new System.Drawing.Size(406, 21);
      cbURL.TabIndex = 2;
      cbURL.TextChanged += new System.EventHandler(cbURL_TextChanged);
      // 
      // btnOpen
      // 
      btnOpen.Location = new System.Drawing.Point(453, 74);
      btnOpen.Name = "btnOpen";
      btnOpen.Size = new System.Drawing.Size(75, 23);
      btnOpen.TabIndex = 4;
      btnOpen.Text = "Apri";
      btnOpen.UseVisualStyleBackColor = true;
      btnOpen.Click += new System.EventHandler(btnOpen_Click);
      // 
      // label1
      // 
      label1.AutoSize = true;
      label1.Location = new System.Drawing.Point(6, 49);
      label1.Name = "label1";
      label1.Size = new System.Drawing.Size(29, 13);
      label1.TabIndex = 1;
      label1.Text = "URL";
      // 
      // label3
      // 
      label3.AutoSize = true;
      label3.Location = new System.Drawing.Point(9, 208);
      label3.Name = "label3";
      label3.Size = new System.Drawing.Size(51, 13);
      label3.TabIndex = 15;
      label3.Text = "Collezioni";
      // 
      // btnCancel
      // 
      btnCancel.DialogResult = DialogResult.Cancel;
      btnCancel.Location = new System.Drawing.Point(471, 436);
      btnCancel.Name = "btnCancel";
      btnCancel.Size = new System.Drawing.Size(75, 23);
      btnCancel.TabIndex = 13;
      btnCancel.Text = "Annulla";
      btnCancel.UseVisualStyleBackColor = true;
      btnCancel.Click += new System.EventHandler(btnCancel_Click);
      // 
      // btnOk
      // 
      btnOk.Location = new System.Drawing.Point(390, 436);
      btnOk.Name = "btnOk";
      btnOk.Size = new System.Drawing.Size(75, 23);
      btnOk.TabIndex = 12;
      btnOk.Text = "OK";
      btnOk.UseVisualStyleBackColor = true;
      btnOk.Click += new System.EventHandler(btnOk_Click);
      // 
      // nodeIcon1
      // 
      nodeIcon1.DataPropertyName = "Icon";
      nodeIcon1.LeftMargin = 1;
      nodeIcon1.ParentColumn = treeColumnPID;
      nodeIcon1.ScaleMode = Aga.Controls.Tree.ImageScaleMode.Clip;
      // 
      // treeColumnPID
      // 
      treeColumnPID.Header = "PID";
      treeColumnPID.SortOrder = System.Windows.Forms.SortOrder.None;
      treeColumnPID.TooltipText = null;
      treeColumnPID.Width = 180;
      // 
      // nodeTextBox1
      // 
      nodeTextBox1.DataPropertyName = "Text";
      nodeTextBox1.IncrementalSearchEnabled = true;
      nodeTextBox1.LeftMargin = 3;
      nodeTextBox1.ParentColumn = null;
      // 
      // label4
      // 
      label4.AutoSize = true;
      label4.Location = new System.Drawing.Point(9, 124);
      label4.Name = "label4";
      label4.Size = new System.Drawing.Size(18, 13);
      label4.TabIndex = 16;
      label4.Text = "ID";
      // 
      // tbPID
      // 
      tbPID.Location = new System.Drawing.Point(69, 121);
      tbPID.Name = "tbPID";
      tbPID.Size = new System.Drawing.Size(217, 20);
      tbPID.TabIndex = 17;
      tbPID.TextChanged += new System.EventHandler(tbPID_TextChanged);
      // 
      // tbLabel
      // 
      tbLabel.Location = new System.Drawing.Point(69, 147);
      tbLabel.Name = "tbLabel";
      tbLabel.Size = new System.Drawing.Size(477, 20);
      tbLabel.TabIndex = 19;
      tbLabel.TextChanged += new System.EventHandler(tbLabel_TextChanged);
      // 
      // label5
      // 
      label5.AutoSize = true;
      label5.Location = new System.Drawing.Point(9, 150);
      label5.Name = "label5";
      label5.Size = new System.Drawing.Size(49, 13);
      label5.TabIndex = 18;
      label5.Text = "Etichetta";
      // 
      // cbContentModel
      // 
      cbContentModel.FormattingEnabled = true;
      cbContentModel.Location = new System.Drawing.Point(69, 173);
      cbContentModel.Name = "cbContentModel";
      cbContentModel.Size = new System.Drawing.Size(477, 21);
      cbContentModel.TabIndex = 20;
      cbContentModel.SelectedIndexChanged += new System.EventHandler(cbContentModel_SelectedIndexChanged);
      // 
      // label6
      // 
      label6.AutoSize = true;
      label6.Location = new System.Drawing.Point(9, 176);
      label6.Name = "label6";
      label6.Size = new System.Drawing.Size(28, 13);
      label6.TabIndex = 21;
      label6.Text = "Tipo";
      // 
      // tvCollections
      // 
      tvCollections.BackColor = System.Drawing.SystemColors.Window;
      tvCollections.Columns.Add(treeColumnPID);
      tvCollections.Columns.Add(treeColumnLabel);
      tvCollections.DefaultToolTipProvider = null;
      tvCollections.DragDropMarkColor = System.Drawing.Color.Black;
      tvCollections.LineColor = System.Drawing.SystemColors.ControlDark;
      tvCollections.LoadOnDemand = true;
      tvCollections.Location = new System.Drawing.Point(12, 226);
      tvCollections.Model = null;
      tvCollections.Name = "tvCollections";
      tvCollections.NodeControls.Add(nodeIcon1);
      tvCollections.NodeControls.Add(nodeTextBox2);
      tvCollections.NodeControls.Add(nodeTextBox3);
      tvCollections.SelectedNode = null;
      tvCollections.Size = new System.Drawing.Size(534, 204);
      tvCollections.TabIndex = 22;
      tvCollections.Text = "treeViewAdv1";
      tvCollections.UseColumns = true;
      tvCollections.SelectionChanged += new System.EventHandler(tvCollections_SelectionChanged);
      // 
      // treeColumnLabel
      // 
      treeColumnLabel.Header = "Etichetta";
      treeColumnLabel.SortOrder = System.Windows.Forms.SortOrder.None;
      treeColumnLabel.TooltipText = null;
      treeColumnLabel.Width = 350;
      // 
      // nodeTextBox2
      // 
      nodeTextBox2.DataPropertyName = "PID";
      nodeTextBox2.IncrementalSearchEnabled = true;
      nodeTextBox2.LeftMargin = 3;
      nodeTextBox2.ParentColumn = treeColumnPID;
      // 
      // nodeTextBox3
      // 
      nodeTextBox3.DataPropertyName = "Label";
      nodeTextBox3.IncrementalSearchEnabled = true;
      nodeTextBox3.LeftMargin = 3;
      nodeTextBox3.ParentColumn = treeColumnLabel;
      // 
      // btnNewCollection
      // 
      btnNewCollection.Enabled = false;
      btnNewCollection.Location = new System.Drawing.Point(12, 436);
      btnNewCollection.Name = "btnNewCollection";
      btnNewCollection.Size = new System.Drawing.Size(113, 23);
      btnNewCollection.TabIndex = 23;
      btnNewCollection.Text = "Nuova collezione...";
      btnNewCollection.UseVisualStyleBackColor = true;
      btnNewCollection.Click += new System.EventHandler(btnNewCollection_Click);
      // 
      // NewDigitalObjectDialog
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      ClientSize = new System.Drawing.Size(558, 471);
      Controls.Add(btnNewCollection);
      Controls.Add(tvCollections);
      Controls.Add(label6);
      Controls.Add(cbContentModel);
      Controls.Add(tbLabel);
      Controls.Add(label5);
      Controls.Add(tbPID);
      Controls.Add(label4);
      Controls.Add(groupBox1);
      Controls.Add(label3);
      Controls.Add(btnCancel);
      Controls.Add(btnOk);
      FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "NewDigitalObjectDialog";
      ShowInTaskbar = false;
      StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      Text = "Nuovo oggetto digitale";
      Load += new System.EventHandler(NewDigitalObjectDialog_Load);
      groupBox1.ResumeLayout(false);
      groupBox1.PerformLayout();
      ResumeLayout(false);
      PerformLayout();

    }

    public NewDigitalObjectDialog() {
      InitializeComponent();
    }

    public IAVRepository Repository {
      get {
        return _repository;
      }
      // Taking an already opened repository fills the content models and the collection tree from
      // it, then disables the archive controls so the caller's repository cannot be swapped.
      set {
        _repository = value;
        foreach (IAVModel model in _repository.GetModelList()) {
          cbContentModel.Items.Add(model);
        }
        _model = new DigitalLibraryTreeModel(DigitalLibraryTreeModel.Filter.Collections);
        _model.Repository = _repository;
        tvCollections.Model = _model;
        UpdateUI();
        cbType.Enabled = false;
        btnBrowse.Enabled = false;
        btnOpen.Enabled = false;
        cbURL.Enabled = false;
      }
    }

    public string Label {
      get {
        return tbLabel.Text;
      }
      set {
        tbLabel.Text = value;
        UpdateUI();
      }
    }

    public string PID {
      get {
        return tbPID.Text;
      }
      set {
        tbPID.Text = value;
        UpdateUI();
      }
    }

    /// <summary>
    /// The getter reads the combo box, so before Load it returns an empty string, not the stored
    /// value.
    /// </summary>
    public string DigitalLibraryType {
      get {
        return cbType.Text;
      }
      set {
        _digitalLibraryType = value;
        if (cbType.Items.Count > 0) {
          // FindString is a prefix match; no match gives -1, which clears the selection.
          cbType.SelectedIndex = cbType.FindString(value);
          UpdateUI();
        }
      }
    }

    /// <summary>
    /// Before Load the type box has no items, so the setter only stores the value and Load copies it in.
    /// The getter throws if the text is not a valid URI.
    /// </summary>
    public System.Uri Url {
      get {
        return new System.Uri(cbURL.Text);
      }
      set {
        _url = value;
        if (cbType.Items.Count > 0) {
          cbURL.Text = value.AbsoluteUri;
          UpdateUI();
        }
      }
    }

    private void UpdateUI() {
      System.Uri uri = null;
      bool isInvalidUri = !Uri.TryCreate(cbURL.Text, UriKind.Absolute, out uri);
      if (!isInvalidUri) {
        isInvalidUri = cbType.Text == FedoraRepository.Label ? (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) : (uri.Scheme != Uri.UriSchemeFile);
      }
      bool fedoraSelected = cbType.Text == FedoraRepository.Label;
      bool fileSystemSelected = cbType.Text == FileSystemRepository.Label;
      bool selectedDigitalLibrary = fedoraSelected || fileSystemSelected;
      // An empty PID is accepted; only non-empty text is checked, and only for FedoraRepository.
      bool isInvalidPID = fedoraSelected ? (tbPID.Text.Length > 0) && !FedoraRepository.IsValidPID(tbPID.Text) : false;
      bool isValidLabel = tbLabel.Text.Trim().Length > 0;
      bool isAnyDestColSelected = fedoraSelected ? !(tvCollections.SelectedNode == null) : true;
      bool isAnyContentModelSelected = fedoraSelected ? !(cbContentModel.SelectedItem == null) : true;
      btnOk.Enabled = !isInvalidUri && selectedDigitalLibrary && !isInvalidPID && isValidLabel && isAnyDestColSelected && isAnyContentModelSelected;
      btnNewCollection.Enabled = fedoraSelected;
    }

    /// <summary>
    /// Returns true only when the repository opened. Uses a cached Basic credential for the URL if
    /// present, otherwise asks the user.
    /// </summary>
    private bool OpenFedoraRepository(Uri url) {
      string userName = null;
      string password = null;
      // Created on demand so that remembering a credential works even when the caller passed none.
      if (CredentialCache == null) CredentialCache = new CredentialCache();
      NetworkCredential credential = CredentialCache.GetCredential(url, "Basic");
      if (credential != null) {
        userName = credential.UserName;
        password = credential.Password;
      }
      else {
        OpenDigitalLibraryDialog openDigitalLibraryDlg = new OpenDigitalLibraryDialog();
        openDigitalLibraryDlg.Protocol = url.Scheme;
        openDigitalLibraryDlg.Port = (uint)url.Port;
        openDigitalLibraryDlg.Host = url.Host;
        openDigitalLibraryDlg.Context = url.PathAndQuery.Trim('/');
        if (openDigitalLibraryDlg.ShowDialog() == DialogResult.OK) {
          userName = openDigitalLibraryDlg.UserName;
          password = openDigitalLibraryDlg.Password;
          // The credential is cached before the open is tried, so a rejected one is removed again
          // below.
          if (openDigitalLibraryDlg.RememberCredential)
            CredentialCache.Add(url, "Basic", new NetworkCredential(userName, password));
        }
        openDigitalLibraryDlg.Dispose();
      }
      // If the login dialog is cancelled, both values stay null and the repository is left
      // unopened without a message. False when it is not opened.
      if ((userName != null) && (password != null)) {
        // The cast relies on btnOpen_Click having just assigned a FedoraRepository.
        try {
          (_repository as FedoraRepository).Open(url, userName, password);
          return true;
        }
        catch (Exception ex) {
          // The error is shown. A refused credential is not kept, so the next try asks again.
          CredentialCache.Remove(url, "Basic");
          MessageBox.Show(ex.Message, "Apri oggetto digitale", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      return false;
    }

    private bool OpenFileSystemRepository(Uri url) {
      try {
        (_repository as FileSystemRepository).Open(url.LocalPath);
        return true;
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, "Apri oggetto digitale", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }
    }

    private void btnCancel_Click(object sender, EventArgs e) {
    }

    /// <summary>
    /// The type items must be added before the stored type and URL are applied. Setting the URL
    /// text raises cbURL_TextChanged, which may change the type again to match the scheme.
    /// </summary>
    private void NewDigitalObjectDialog_Load(object sender, EventArgs e) {
      cbType.Items.Add(FileSystemRepository.Label);
      cbType.Items.Add(FedoraRepository.Label);
      cbType.SelectedIndex = cbType.FindString(_digitalLibraryType);
      foreach (System.Uri mru in _mostRecentlyUsedUriList) {
        cbURL.Items.Add(mru.AbsoluteUri);
      }
      cbURL.Text = (_url != null) ? _url.AbsoluteUri : "";
      tbPID.Text = PID;
      tbLabel.Text = Label;
      UpdateUI();
    }

    /// <summary>
    /// The values go back through the property setters, each of which also calls UpdateUI.
    /// </summary>
    private void btnOk_Click(object sender, EventArgs e) {
      Label = tbLabel.Text;
      PID = tbPID.Text;
      DigitalLibraryType = cbType.Text;

      if (tvCollections.SelectedNode != null) {
        // The node's Tag is assumed to be a CollectionNode, the node type this tree model creates.
        DigitalLibraryTreeModel.CollectionNode collection = (DigitalLibraryTreeModel.CollectionNode)tvCollections.SelectedNode.Tag;
        Collection = collection.PID;
      }
      else {
        Collection = null;
      }
      ContentModel = (cbContentModel.SelectedItem != null) ? ((IAVModel)cbContentModel.SelectedItem).Id : null;
      System.Uri url;
      if (Uri.TryCreate(cbURL.Text, UriKind.Absolute, out url) && url.IsFile) {
        folderBrowserDialog1.SelectedPath = url.LocalPath;
      }
      DialogResult = DialogResult.OK;
      Close();
    }

    private void cbType_SelectedIndexChanged(object sender, EventArgs e) {
      UpdateUI();
    }

    private void cbURL_TextChanged(object sender, EventArgs e) {
      if (cbURL.Text.StartsWith("http://") || cbURL.Text.StartsWith("https://"))
        cbType.SelectedIndex = cbType.FindStringExact(FedoraRepository.Label);
      else if (cbURL.Text.StartsWith("file://"))
        cbType.SelectedIndex = cbType.Items.IndexOf(FileSystemRepository.Label);
      UpdateUI();
    }

    /// <summary>
    /// Starts the folder browser at the current file URL, if any.
    /// </summary>
    private void btnBrowse_Click(object sender, EventArgs e) {
      Uri uri = null;
      if (Uri.TryCreate(cbURL.Text, UriKind.Absolute, out uri) && uri.IsFile) {
        folderBrowserDialog1.SelectedPath = uri.LocalPath;
      }
      if (folderBrowserDialog1.ShowDialog() == DialogResult.OK) {
        string path = folderBrowserDialog1.SelectedPath;
        cbURL.Text = new System.Uri(path).AbsoluteUri;
        // Index 0 is the FileSystemRepository entry, because Load adds it first.
        cbType.SelectedIndex = 0;
        // Only this dialog's drop-down gets the entry; the static recent list is updated only by a
        // successful open.
        if (!cbURL.Items.Contains(cbURL.Text)) {
          cbURL.Items.Add(cbURL.Text);
        }
      }
      UpdateUI();
    }

    private void btnOpen_Click(object sender, EventArgs e) {
      string url = cbURL.Text;
      // This check is stricter than the Uri constructor: a bare path like "C:\data" is rejected
      // and the user is warned.
      if (Uri.IsWellFormedUriString(url, UriKind.Absolute)) {
        System.Uri uri = new System.Uri(url);
        bool opened = false;
        // Each open replaces the repository with a new instance of the selected type. If neither
        // type is selected, opened stays false.
        if (cbType.Text == FileSystemRepository.Label) {
          _repository = new FileSystemRepository();
          opened = OpenFileSystemRepository(uri);
        }
        else if (cbType.Text == FedoraRepository.Label) {
          _repository = new FedoraRepository();
          opened = OpenFedoraRepository(uri);
        }
        // An archive that did not open is not kept, and nothing of it is listed.
        if (!opened) {
          _repository = null;
          cbContentModel.Items.Clear();
          tvCollections.Model = null;
          return;
        }
        // A failure here is shown, and the URI is then not added to the recent list.
        try {
          cbContentModel.Items.Clear();
          foreach (IAVModel model in _repository.GetModelList()) {
            cbContentModel.Items.Add(model);
          }
          _model = new DigitalLibraryTreeModel(DigitalLibraryTreeModel.Filter.Collections);
          _model.Repository = _repository;
          tvCollections.Model = _model;
          // Items exist by now, so this also writes the normalized AbsoluteUri back into the URL
          // box.
          Url = uri;
          if (!_mostRecentlyUsedUriList.Contains(uri)) _mostRecentlyUsedUriList.Add(uri);
        }
        catch (Exception ex) {
          MessageBox.Show(ex.Message, "Apri oggetto digitale", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      else {
        MessageBox.Show("L'URL inserita non è valida", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }

    private void tbPID_TextChanged(object sender, EventArgs e) {
      UpdateUI();
    }

    private void tbLabel_TextChanged(object sender, EventArgs e) {
      UpdateUI();
    }

    private void cbContentModel_SelectedIndexChanged(object sender, EventArgs e) {
      UpdateUI();
    }

    private void tvCollections_SelectionChanged(object sender, EventArgs e) {
      UpdateUI();
    }

    /// <summary>
    /// Requires the dialog to be shown with a MainForm as Owner; the cast throws otherwise.
    /// </summary>
    private void btnNewCollection_Click(object sender, EventArgs e) {
      MainForm mainForm = (MainForm)this.Owner;
      if (mainForm.CreateCollection()) {
        // A new tree model is built so the tree reloads and shows the new collection.
        _model = new DigitalLibraryTreeModel(DigitalLibraryTreeModel.Filter.Collections);
        _model.Repository = _repository;
        tvCollections.Model = _model;
      }
    }

  }
}

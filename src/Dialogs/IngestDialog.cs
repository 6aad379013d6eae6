/*
 * Lets the user choose a digital library and a target collection for a DigitalObject that the
 * caller supplies, and shows how each of that object's data streams will be loaded. On Load, the
 * dialog fills the Datastream tab from the object's data streams and pre-fills the archive fields,
 * but it opens no library. The Open button asks the shared DigitalLibraryManager for a file-system
 * or Fedora repository, binds the manager's model to the collection tree and rebuilds the
 * mappings. OK writes the chosen collection, id and label into public fields for the caller. The
 * static CreateCollection builds a collection object with its DC, RELS-EXT and PREVIEW data
 * streams.
 */
namespace AVIndexer.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Aga.Controls.Tree;
    using Aga.Controls.Tree.NodeControls;
    using AVIndexer.DL;
    using System.Xml;


    public class IngestDialog : Form
    {
        /// <summary>
        /// One row of the Datastream tab. Id is the dictionary key; SourceUrl is fixed; NewUrl
        /// starts equal to it and is what the user edits.
        /// </summary>
        public class UriMapping : Node
        {
            /// <summary>
            /// The source URI is written only by the constructor, so SourceUrl keeps reporting the
            /// original location whatever the user types.
            /// </summary>
            private Uri _sourceUrl;
            private Uri _newUrl;
            private string _controlGroup;
            private string _id;

            /// <summary>
            /// Every mapping starts checked in the Sel. column, which nodeCheckBox1 binds to
            /// Selected.
            /// </summary>
            private bool _selected = true;

            public UriMapping(string id, Uri sourceUrl, string controlGroup)
            {
                _id = id;
                _newUrl = sourceUrl;
                _sourceUrl = sourceUrl;
                _controlGroup = controlGroup;
            }

            public string Id
            {
                get { return _id; }
            }

            public bool Selected
            {
                get { return _selected; }
                set
                {
                    _selected = value;
                    // NotifyModel reports this node to its TreeModel, whose NodesChanged event
                    // LoadDataStreamMappingModel routes to treeViewAdv1_NodesChanged.
                    NotifyModel();
                }
            }

            public string SourceUrl
            {
                get { return _sourceUrl.AbsoluteUri; }
            }

            public string NewUrl
            {
                get { return _newUrl.AbsoluteUri; }
                set
                {
                    // Text that is not an absolute URI leaves the URL as it was.
                    Uri uri;
                    if (Uri.TryCreate(value, UriKind.Absolute, out uri))
                        _newUrl = uri;
                    NotifyModel();
                }
            }

            public string ControlGroup
            {
                get { return _controlGroup; }
                set
                {
                    // Any string is stored. The grid's combo offers M (Gestito), R (Rediretto) and
                    // E (Esterno).
                    _controlGroup = value;
                    NotifyModel();
                }
            }
        }

        /// <summary>
        /// Optional inputs read by InitializeDigitalLibraryPanel when the form loads. A null value
        /// leaves the default archive type and an empty URL box.
        /// </summary>
        public Uri Url = null;
        /// <summary>
        /// Must be set before the dialog is shown, because Load reads its data streams, Id and
        /// Label without a null check.
        /// </summary>
        public DigitalObject DigitalObject = null;
        public string DigitalLibraryType = null;
        /// <summary>
        /// Outputs set only by btnOk_Click. CollectionId stays null when no tree node is selected.
        /// </summary>
        public string CollectionId = null;
        public string DigitalObjectId = null;
        public string DigitalObjectLabel = null;

        private IContainer components = null;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private Button btnOk;
        private Button btnCancel;
        private Label label3;
        private GroupBox groupBox1;
        private ComboBox cbType;
        private Button btnBrowse;
        private Label label2;
        private ComboBox cbURL;
        private Button btnOpen;
        private Label label1;
        private TreeViewAdv tvContent;
        private TreeViewAdv treeViewAdv1;
        private Label label5;
        private Label label6;
        private TreeColumn treeColumn1;
        private TreeColumn treeColumn2;
        private NodeTextBox nodeTextBox1;
        private NodeComboBox nodeComboBox1;
        private TreeColumn treeColumnPID;
        private TreeColumn treeColumnLabel;
        private NodeIcon nodeIcon1;
        private NodeTextBox nodeTextBox3;
        private NodeTextBox nodeTextBox4;
        private TextBox tbLabel;
        private Label label7;
        private TextBox tbPID;
        private Label label4;
        private FolderBrowserDialog folderBrowserDialog1;
        private Button button1;
        private TreeColumn treeColumn4;
        private NodeCheckBox nodeCheckBox1;
        private TreeColumn treeColumn5;
        private NodeTextBox nodeTextBox5;
        private Button btnNewCollection;

        public Dictionary<string, UriMapping> DataStreamMapping
        {
            // Returns the live dictionary itself, so later edits in the grid are visible to
            // whoever holds it.
            get { return _dataStreamMapping; }
        }

        public IDigitalLibrary DigitalLibrary
        {
            // Null until an archive has been opened. UpdateUI uses this to decide whether OK can
            // be pressed.
            get { return _digitalLibraryManager.DigitalLibrary; }
        }

        /// <summary>
        /// Where the library's credentials are looked up and remembered; MainForm shares its own.
        /// </summary>
        public System.Net.CredentialCache CredentialCache
        {
            get { return _digitalLibraryManager.CredentialCache; }
            set { _digitalLibraryManager.CredentialCache = value; }
        }

        /// <summary>
        /// Maps each data stream Id to its row. It is cleared and refilled whenever the digital
        /// object's streams are reloaded.
        /// </summary>
        private Dictionary<string, UriMapping> _dataStreamMapping = new Dictionary<string, UriMapping>();
        /// <summary>
        /// Holds the opened library, its tree model and the recent-URL list. All the handlers in
        /// this dialog share it.
        /// </summary>
        private DigitalLibraryManager _digitalLibraryManager = new DigitalLibraryManager();

        public IngestDialog()
        {
            InitializeComponent();
        }

        private void InitializeDataStreamMapping()
        {
            _dataStreamMapping.Clear();
            // Rebuilt from scratch on every call, so any edits made in the Datastream tab are lost
            // each time an archive is opened. Entries are keyed by data stream id, which is unique
            // in the object even where two data streams have the same URL.
            foreach (DataStream d in DigitalObject.DataStreamList)
            {
                string sourceUrl = d.Uri.AbsoluteUri;
                string controlGroup = null;
                // MPEG-7 and RELS-EXT are always managed. Other streams are redirected only for the plain http
                // scheme. https, file and any other scheme fall through to managed.
                if (d.Id == "MPEG-7" || d.Id == "RELS-EXT")
                {
                    controlGroup = "M (Gestito)";
                }
                else if (new Uri(sourceUrl).Scheme == Uri.UriSchemeHttp)
                {
                    controlGroup = "R (Rediretto)";
                }
                else
                {
                    controlGroup = "M (Gestito)";
                }
                UriMapping u = new UriMapping(d.Id, new Uri(sourceUrl), controlGroup);
                // Dictionary.Add throws if two data streams in DataStreamList share the same Id.
                _dataStreamMapping.Add(u.Id, u);
            }
        }

        private void LoadDataStreamMappingModel()
        {
            // A fresh TreeModel is built each time, so the grid drops every row before the current
            // mappings are added back as flat root nodes.
            TreeModel m = new TreeModel();
            foreach (UriMapping mapping in _dataStreamMapping.Values)
            {
                m.Nodes.Add(mapping);
            }
            // The handler is attached to the new model before it is bound. Edits are therefore
            // caught from the first one onward.
            m.NodesChanged += new EventHandler<TreeModelEventArgs>(treeViewAdv1_NodesChanged);
            treeViewAdv1.Model = m;
        }

        /// <summary>
        /// Only single-node edits are handled. The edited mapping is stored again under its
        /// unchanged Id key, and the whole model is rebuilt so the view shows the new
        /// values.
        /// </summary>
        private void treeViewAdv1_NodesChanged(object sender, TreeModelEventArgs e)
        {
            // Change events that carry several nodes at once are ignored.
            if (e.Children.Length == 1)
            {
                UriMapping u = (UriMapping)e.Children[0];
                _dataStreamMapping[u.Id] = u;
                // The rebuild reuses the same UriMapping instances, so values the user has just
                // edited are kept.
                LoadDataStreamMappingModel();
            }
        }

        private void InitializeDigitalLibraryPanel()
        {
            // Item order matters: index 0 is File System and index 1 is Fedora.
            // cbType_SelectedIndexChanged and cbURL_TextChanged both rely on these positions.
            cbType.Items.Add(FileSystemRepository.Label);
            cbType.Items.Add(FedoraRepository.Label);
            cbType.SelectedIndex = 0;

            // The PID box is pre-filled only when the object's Id contains a colon. For example,
            // demo:12 is kept, while 12 leaves the box empty.
            tbPID.Text = DigitalObject.Id.Contains(":") ? DigitalObject.Id : "";
            tbLabel.Text = DigitalObject.Label;
            foreach (Uri uri in _digitalLibraryManager.MostRecentlyUsedUriList)
            {
                cbURL.Items.Add(uri.AbsoluteUri);
            }

            if (Url != null)
            {
                // Setting the text fires cbURL_TextChanged, which picks the type from the URL
                // prefix. DigitalLibraryType is applied afterwards so it wins.
                cbURL.Text = Url.AbsoluteUri;
            }
            if (DigitalLibraryType != null)
            {
                // FindStringExact returns -1 for an unknown name, and that clears the type
                // selection.
                cbType.SelectedIndex = cbType.FindStringExact(DigitalLibraryType);
            }
        }

        private void UpdateUI()
        {
            // OK depends only on whether a library is open. Empty PID or label text does not
            // disable it.
            btnOk.Enabled = _digitalLibraryManager.DigitalLibrary != null;
            btnNewCollection.Enabled = false;
            // Only an exact FedoraRepository allows new collections. Subclasses do not match.
            if (_digitalLibraryManager.DigitalLibrary != null && _digitalLibraryManager.DigitalLibrary.GetType() == typeof(FedoraRepository))
            {
                btnNewCollection.Enabled = true;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string pid = tbPID.Text.Trim();
            // The lookup uses the trimmed PID. For example, "  demo:1 " is checked as demo:1.
            if (_digitalLibraryManager.DigitalLibrary.Get(pid) != null)
            {
                if(MessageBox.Show(String.Format("Esiste già un oggetto digitale con id '{0}'\nVuoi sovrascriverlo?", pid), "Carica Oggetto Digitale", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No){
                    return;
                }
                // Answering Yes deletes the existing object here, while the dialog is still open.
                // Answering No returns with nothing changed and the dialog stays up.
                _digitalLibraryManager.DigitalLibrary.Delete(pid);
            }
            if (tvContent.SelectedNode != null)
            {
                // The cast expects every node of tvContent to carry a CollectionNode in its Tag.
                DigitalLibraryTreeModel.CollectionNode collectionNode = (DigitalLibraryTreeModel.CollectionNode)tvContent.SelectedNode.Tag;
                CollectionId = collectionNode.PID;
            }
            DigitalObjectId = tbPID.Text.Trim();
            DigitalObjectLabel = tbLabel.Text.Trim();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void IngestDialog_Load(object sender, EventArgs e)
        {
            // Mappings are built before the panel. No library is opened here, so OK stays disabled
            // until Open succeeds.
            InitializeDataStreamMapping();
            LoadDataStreamMappingModel();
            InitializeDigitalLibraryPanel();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            Uri uri = null;
            // se l'url inserito nella combo è un file system provo ad inzializzare il folderBrowserDialog 
            if (Uri.TryCreate(cbURL.Text, UriKind.Absolute, out uri) && uri.IsFile)
            {
                folderBrowserDialog1.SelectedPath = uri.LocalPath;
            }
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                string folder = folderBrowserDialog1.SelectedPath;
                cbURL.Text = new Uri(folder).AbsoluteUri;
                cbType.SelectedIndex = 0;
                // This avoids a duplicate drop-down entry when the same folder is picked twice.
                if (!cbURL.Items.Contains(cbURL.Text))
                {
                    cbURL.Items.Add(cbURL.Text);
                }
            }
        }

        private void OpenDigitalLibrary()
        {
            string url = cbURL.Text;
            // Text that is not a well-formed absolute URI, such as a bare word like archivio, is
            // rejected with a warning, and no library is opened.
            if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                Uri uri = new Uri(url);
                // The choice follows the displayed type text. If it matches neither label, nothing
                // is opened, but the model, mappings and buttons are still refreshed.
                if (cbType.Text == FileSystemRepository.Label)
                {
                    _digitalLibraryManager.OpenFileSystemRepository(uri);
                }
                else if (cbType.Text == FedoraRepository.Label)
                {
                    _digitalLibraryManager.OpenFedoraRepository(uri);
                }
                // Rebinding the tree shows the manager's current model. UpdateUI then enables OK,
                // and New Collection only for Fedora.
                tvContent.Model = _digitalLibraryManager.Model;
                InitializeDataStreamMapping();
                LoadDataStreamMappingModel();
                UpdateUI();
            }
            else
            {
                MessageBox.Show("L'URL inserita non è valida", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            OpenDigitalLibrary();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void tbPID_TextChanged(object sender, EventArgs e)
        {
            // The result of UpdateUI depends only on the open library, so typing here cannot
            // change which buttons are enabled.
            UpdateUI();
        }

        private void tbLabel_TextChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void cbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // se è stato scelto il Tipo = "File System" abilito il pulsante "Sfoglia..."
            if (cbType.SelectedIndex == 0)
            {
                btnBrowse.Enabled = true;
            }
            else
            {
                btnBrowse.Enabled = false;
            }
        }

        private void btnNewCollection_Click(object sender, EventArgs e)
        {
            NewCollectionDialog dlg = new NewCollectionDialog();
            dlg.Repository = DigitalLibrary;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Creation errors are shown in a message box instead of closing the dialog.
                    CreateCollection(DigitalLibrary, dlg);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Nuova collezione", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // The structure refresh runs even after a failure, so the tree reloads whatever
                // the library now holds.
                _digitalLibraryManager.Model.OnStructureChanged();
            }
            // Disposed here because the dialog was shown modally and is not reused.
            dlg.Dispose();
        }

        /// <summary>
        /// Makes in the library the collection that the dialog describes: the object, its DC
        /// (with dc:type collection), RELS-EXT and PREVIEW datastreams. MainForm.CreateCollection
        /// calls it too.
        /// </summary>
        public static IDigitalObject CreateCollection(IDigitalLibrary digitalLibrary, NewCollectionDialog dlg)
        {
            string id = dlg.Id;
            string label = dlg.Label;
            System.Drawing.Image preview = dlg.Preview;
            string titleIt = dlg.TitleIt;
            string titleEn = dlg.TitleEn;
            string descriptionIt = dlg.DescriptionIt;
            string descriptionEn = dlg.DescriptionEn;
            List<string> models = dlg.Models;

            IDigitalObject obj = digitalLibrary.Create(id, label);
            // Every later call uses the Id of the returned object instead of the one typed into
            // the dialog.
            id = obj.Id;

            string dc = digitalLibrary.GetDataStreamContent(id, "DC");
            byte[] b = null;

            XmlDocument document = new XmlDocument();
            // LoadXml throws XmlException if the stored DC is not well-formed XML.
            document.LoadXml(dc);
            XmlNamespaceManager nm = new XmlNamespaceManager(document.NameTable);
            nm.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
            nm.AddNamespace("oai_dc", "http://www.openarchives.org/OAI/2.0/oai_dc/");
            // The prefixed XPath needs the namespace manager. An existing title is overwritten,
            // and a missing one is appended as a new dc:title.
            XmlNode title = document.SelectSingleNode("/oai_dc:dc/dc:title", nm);
            if (title != null)
            {
                title.InnerText = titleIt;
            }
            else
            {
                XmlElement t = document.CreateElement("dc:title", "http://purl.org/dc/elements/1.1/");
                t.InnerText = titleIt;
                document.DocumentElement.AppendChild(t);
            }
            // Description and type are always appended, never replaced. A DC that already has a
            // description ends up with two.
            XmlElement description = document.CreateElement("dc:description", "http://purl.org/dc/elements/1.1/");
            description.InnerText = descriptionIt;
            document.DocumentElement.AppendChild(description);

            XmlElement type = document.CreateElement("dc:type", "http://purl.org/dc/elements/1.1/");
            type.InnerText = "collection";
            document.DocumentElement.AppendChild(type);

            // The edited document is saved back as UTF-8 bytes, replacing the DC stream.
            dc = document.OuterXml;

            b = System.Text.Encoding.UTF8.GetBytes(dc);
            digitalLibrary.modifyDatastream(id, "DC", b);
            // RELS-EXT
            string rels = String.Format("<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">\n<rdf:Description rdf:about=\"info:fedora/{0}\">\n", id);
            foreach (string m in models)
            {
                // This adds one hasModel element per model. An empty list leaves the Description
                // with no children.
                rels += String.Format("<hasModel xmlns=\"info:fedora/fedora-system:def/model#\" rdf:resource=\"info:fedora/{0}\"/>", m);
            }
            rels += "</rdf:Description>\n</rdf:RDF>";
            b = System.Text.Encoding.UTF8.GetBytes(rels);
            digitalLibrary.addDatastream(id,
                "RELS-EXT",
                FedoraRepository.ControlGroupXml,
                null, // location
                null, // altIDs
                "RDF Statements about this object",
                true, // versionable
                FedoraRepository.StateActive,
                null, // formatURI
                FedoraRepository.ChecksumTypeDisable, // checksum Type
                null, // checksum
                "text/xml",
                "Datastream RELS-EXT aggiunto tramite AVIndexer",
                b);

            // preview
            System.Drawing.ImageConverter converter = new System.Drawing.ImageConverter();
            // The preview is serialized with ImageConverter. Its label records the pixel size, for
            // example Anteprima immagine 160x120.
            b = (byte[])converter.ConvertTo(preview, typeof(byte[]));
            digitalLibrary.addDatastream(id,
                "PREVIEW",
                FedoraRepository.ControlGroupManaged,
                null, // location
                null, // altIDs
                String.Format("Anteprima immagine {0}x{1}", preview.Width, preview.Height),
                true, // versionable
                FedoraRepository.StateActive,
                null, // formatURI
                FedoraRepository.ChecksumTypeDisable, // checksum Type
                null, // checksum
                "image/jpeg",
                "Datastream PREVIEW aggiunto tramite AVIndexer",
                b);
            return obj;
        }

        private void cbURL_TextChanged(object sender, EventArgs e)
        {
            if (cbURL.Text.StartsWith("http://") || cbURL.Text.StartsWith("https://"))
            {
                cbType.SelectedIndex = 1;
            }
            else
            {
                cbType.SelectedIndex = 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // This releases the designer's component container before the base form disposes its
            // controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds both tabs and binds the grid columns to UriMapping by property name: Selected,
        /// Id, ControlGroup and NewUrl. The column headed URL sorgente therefore shows and edits
        /// NewUrl, not SourceUrl.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.btnNewCollection = new Button();
            this.tbLabel = new TextBox();
            this.label7 = new Label();
            this.tbPID = new TextBox();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label3 = new Label();
            this.groupBox1 = new GroupBox();
            this.cbType = new ComboBox();
            this.btnBrowse = new Button();
            this.label2 = new Label();
            this.cbURL = new ComboBox();
            this.btnOpen = new Button();
            this.label1 = new Label();
            this.tvContent = new TreeViewAdv();
            this.treeColumnPID = new TreeColumn();
            this.treeColumnLabel = new TreeColumn();
            this.nodeIcon1 = new NodeIcon();
            this.nodeTextBox3 = new NodeTextBox();
            this.nodeTextBox4 = new NodeTextBox();
            this.tabPage2 = new TabPage();
            this.button1 = new Button();
            this.label6 = new Label();
            this.treeViewAdv1 = new TreeViewAdv();
            this.treeColumn4 = new TreeColumn();
            this.treeColumn5 = new TreeColumn();
            this.treeColumn2 = new TreeColumn();
            this.treeColumn1 = new TreeColumn();
            this.nodeCheckBox1 = new NodeCheckBox();
            this.nodeTextBox5 = new NodeTextBox();
            this.nodeComboBox1 = new NodeComboBox();
            this.nodeTextBox1 = new NodeTextBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(561, 453);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.btnNewCollection);
            this.tabPage1.Controls.Add(this.tbLabel);
            this.tabPage1.Controls.Add(this.label7);
            this.tabPage1.Controls.Add(this.tbPID);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.label5);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Controls.Add(this.tvContent);
            this.tabPage1.Location = new Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(553, 427);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Digital Library";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // btnNewCollection
            // 
            this.btnNewCollection.Enabled = false;
            this.btnNewCollection.Location = new Point(6, 392);
            this.btnNewCollection.Name = "btnNewCollection";
            this.btnNewCollection.Size = new Size(113, 23);
            this.btnNewCollection.TabIndex = 3;
            this.btnNewCollection.Text = "Nuova collezione...";
            this.btnNewCollection.UseVisualStyleBackColor = true;
            this.btnNewCollection.Click += new EventHandler(this.btnNewCollection_Click);
            // 
            // tbLabel
            // 
            this.tbLabel.Location = new Point(291, 156);
            this.tbLabel.Name = "tbLabel";
            this.tbLabel.Size = new Size(249, 20);
            this.tbLabel.TabIndex = 18;
            this.tbLabel.TextChanged += new EventHandler(this.tbLabel_TextChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(236, 159);
            this.label7.Name = "label7";
            this.label7.Size = new Size(49, 13);
            this.label7.TabIndex = 17;
            this.label7.Text = "Etichetta";
            // 
            // tbPID
            // 
            this.tbPID.Location = new Point(37, 156);
            this.tbPID.Name = "tbPID";
            this.tbPID.Size = new Size(170, 20);
            this.tbPID.TabIndex = 16;
            this.tbPID.TextChanged += new EventHandler(this.tbPID_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(6, 159);
            this.label4.Name = "label4";
            this.label4.Size = new Size(18, 13);
            this.label4.TabIndex = 15;
            this.label4.Text = "ID";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(3, 15);
            this.label5.Name = "label5";
            this.label5.Size = new Size(451, 13);
            this.label5.TabIndex = 14;
            this.label5.Text = "Apri l'archivio,  inserisci Id ed Etichetta e seleziona la collezione dove caricare l'oggetto digitale";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(3, 190);
            this.label3.Name = "label3";
            this.label3.Size = new Size(56, 13);
            this.label3.TabIndex = 13;
            this.label3.Text = "Contenuto";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbType);
            this.groupBox1.Controls.Add(this.btnBrowse);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cbURL);
            this.groupBox1.Controls.Add(this.btnOpen);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new Point(6, 40);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(534, 103);
            this.groupBox1.TabIndex = 12;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Archivio";
            // 
            // cbType
            // 
            this.cbType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbType.FormattingEnabled = true;
            this.cbType.Location = new Point(41, 19);
            this.cbType.Name = "cbType";
            this.cbType.Size = new Size(172, 21);
            this.cbType.TabIndex = 1;
            this.cbType.SelectedIndexChanged += new EventHandler(this.cbType_SelectedIndexChanged);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new Point(453, 45);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new Size(75, 23);
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "Sfoglia...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(6, 22);
            this.label2.Name = "label2";
            this.label2.Size = new Size(28, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Tipo";
            // 
            // cbURL
            // 
            this.cbURL.FormattingEnabled = true;
            this.cbURL.Location = new Point(41, 46);
            this.cbURL.Name = "cbURL";
            this.cbURL.Size = new Size(406, 21);
            this.cbURL.TabIndex = 2;
            this.cbURL.TextChanged += new EventHandler(this.cbURL_TextChanged);
            // 
            // btnOpen
            // 
            this.btnOpen.Location = new Point(453, 74);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new Size(75, 23);
            this.btnOpen.TabIndex = 4;
            this.btnOpen.Text = "Apri";
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new EventHandler(this.btnOpen_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(6, 49);
            this.label1.Name = "label1";
            this.label1.Size = new Size(29, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "URL";
            // 
            // tvContent
            // 
            this.tvContent.BackColor = SystemColors.Window;
            this.tvContent.Columns.Add(this.treeColumnPID);
            this.tvContent.Columns.Add(this.treeColumnLabel);
            this.tvContent.DefaultToolTipProvider = null;
            this.tvContent.DragDropMarkColor = Color.Black;
            this.tvContent.LineColor = SystemColors.ControlDark;
            this.tvContent.LoadOnDemand = true;
            this.tvContent.Location = new Point(6, 206);
            this.tvContent.Model = null;
            this.tvContent.Name = "tvContent";
            this.tvContent.NodeControls.Add(this.nodeIcon1);
            this.tvContent.NodeControls.Add(this.nodeTextBox3);
            this.tvContent.NodeControls.Add(this.nodeTextBox4);
            this.tvContent.SelectedNode = null;
            this.tvContent.Size = new Size(534, 180);
            this.tvContent.TabIndex = 11;
            this.tvContent.Text = "treeViewAdv1";
            this.tvContent.UseColumns = true;
            // 
            // treeColumnPID
            // 
            this.treeColumnPID.Header = "PID";
            this.treeColumnPID.SortOrder = SortOrder.None;
            this.treeColumnPID.TooltipText = null;
            this.treeColumnPID.Width = 200;
            // 
            // treeColumnLabel
            // 
            this.treeColumnLabel.Header = "Etichetta";
            this.treeColumnLabel.SortOrder = SortOrder.None;
            this.treeColumnLabel.TooltipText = null;
            this.treeColumnLabel.Width = 330;
            // 
            // nodeIcon1
            // 
            this.nodeIcon1.DataPropertyName = "Icon";
            this.nodeIcon1.LeftMargin = 1;
            this.nodeIcon1.ParentColumn = this.treeColumnPID;
            this.nodeIcon1.ScaleMode = ImageScaleMode.Clip;
            // 
            // nodeTextBox3
            // 
            this.nodeTextBox3.DataPropertyName = "PID";
            this.nodeTextBox3.IncrementalSearchEnabled = true;
            this.nodeTextBox3.LeftMargin = 3;
            this.nodeTextBox3.ParentColumn = this.treeColumnPID;
            this.nodeTextBox3.Trimming = StringTrimming.EllipsisCharacter;
            // 
            // nodeTextBox4
            // 
            this.nodeTextBox4.DataPropertyName = "Label";
            this.nodeTextBox4.IncrementalSearchEnabled = true;
            this.nodeTextBox4.LeftMargin = 3;
            this.nodeTextBox4.ParentColumn = this.treeColumnLabel;
            this.nodeTextBox4.Trimming = StringTrimming.EllipsisCharacter;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.button1);
            this.tabPage2.Controls.Add(this.label6);
            this.tabPage2.Controls.Add(this.treeViewAdv1);
            this.tabPage2.Location = new Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new Size(553, 427);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Datastream";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Enabled = false;
            this.button1.Location = new Point(3, 398);
            this.button1.Name = "button1";
            this.button1.Size = new Size(169, 23);
            this.button1.TabIndex = 3;
            this.button1.Text = "Carica i datastream selezionati";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(3, 14);
            this.label6.Name = "label6";
            this.label6.Size = new Size(321, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "Definisci gli URL sorgente dei datastream riferiti nell'oggetto digitale";
            // 
            // treeViewAdv1
            // 
            this.treeViewAdv1.BackColor = SystemColors.Window;
            this.treeViewAdv1.Columns.Add(this.treeColumn4);
            this.treeViewAdv1.Columns.Add(this.treeColumn5);
            this.treeViewAdv1.Columns.Add(this.treeColumn2);
            this.treeViewAdv1.Columns.Add(this.treeColumn1);
            this.treeViewAdv1.DefaultToolTipProvider = null;
            this.treeViewAdv1.DragDropMarkColor = Color.Black;
            this.treeViewAdv1.FullRowSelect = true;
            this.treeViewAdv1.GridLineStyle = GridLineStyle.HorizontalAndVertical;
            this.treeViewAdv1.LineColor = SystemColors.ControlDark;
            this.treeViewAdv1.Location = new Point(6, 30);
            this.treeViewAdv1.Model = null;
            this.treeViewAdv1.Name = "treeViewAdv1";
            this.treeViewAdv1.NodeControls.Add(this.nodeCheckBox1);
            this.treeViewAdv1.NodeControls.Add(this.nodeTextBox5);
            this.treeViewAdv1.NodeControls.Add(this.nodeComboBox1);
            this.treeViewAdv1.NodeControls.Add(this.nodeTextBox1);
            this.treeViewAdv1.SelectedNode = null;
            this.treeViewAdv1.Size = new Size(538, 362);
            this.treeViewAdv1.TabIndex = 0;
            this.treeViewAdv1.Text = "treeViewAdv1";
            this.treeViewAdv1.UseColumns = true;
            // 
            // treeColumn4
            // 
            this.treeColumn4.Header = "Sel.";
            this.treeColumn4.SortOrder = SortOrder.None;
            this.treeColumn4.TooltipText = null;
            this.treeColumn4.Width = 40;
            // 
            // treeColumn5
            // 
            this.treeColumn5.Header = "Id";
            this.treeColumn5.SortOrder = SortOrder.None;
            this.treeColumn5.TooltipText = null;
            this.treeColumn5.Width = 80;
            // 
            // treeColumn2
            // 
            this.treeColumn2.Header = "Gestione";
            this.treeColumn2.SortOrder = SortOrder.None;
            this.treeColumn2.TooltipText = null;
            this.treeColumn2.Width = 100;
            // 
            // treeColumn1
            // 
            this.treeColumn1.Header = "URL sorgente";
            this.treeColumn1.SortOrder = SortOrder.None;
            this.treeColumn1.TooltipText = null;
            this.treeColumn1.Width = 314;
            // 
            // nodeCheckBox1
            // 
            this.nodeCheckBox1.DataPropertyName = "Selected";
            this.nodeCheckBox1.EditEnabled = true;
            this.nodeCheckBox1.LeftMargin = 0;
            this.nodeCheckBox1.ParentColumn = this.treeColumn4;
            // 
            // nodeTextBox5
            // 
            this.nodeTextBox5.DataPropertyName = "Id";
            this.nodeTextBox5.IncrementalSearchEnabled = true;
            this.nodeTextBox5.LeftMargin = 3;
            this.nodeTextBox5.ParentColumn = this.treeColumn5;
            // 
            // nodeComboBox1
            // 
            this.nodeComboBox1.DataPropertyName = "ControlGroup";
            this.nodeComboBox1.DropDownItems.Add("M (Gestito)");
            this.nodeComboBox1.DropDownItems.Add("R (Rediretto)");
            this.nodeComboBox1.DropDownItems.Add("E (Esterno)");
            this.nodeComboBox1.EditEnabled = true;
            this.nodeComboBox1.EditOnClick = true;
            this.nodeComboBox1.IncrementalSearchEnabled = true;
            this.nodeComboBox1.LeftMargin = 3;
            this.nodeComboBox1.ParentColumn = this.treeColumn2;
            // 
            // nodeTextBox1
            // 
            this.nodeTextBox1.DataPropertyName = "NewUrl";
            this.nodeTextBox1.EditEnabled = true;
            this.nodeTextBox1.EditOnClick = true;
            this.nodeTextBox1.IncrementalSearchEnabled = true;
            this.nodeTextBox1.LeftMargin = 3;
            this.nodeTextBox1.ParentColumn = this.treeColumn1;
            this.nodeTextBox1.Trimming = StringTrimming.EllipsisPath;
            // 
            // btnOk
            // 
            this.btnOk.Enabled = false;
            this.btnOk.Location = new Point(413, 471);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(494, 471);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Annulla";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // IngestDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(584, 506);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IngestDialog";
            this.ShowInTaskbar = false;
            this.Text = "Carica oggetto digitale";
            this.Load += new EventHandler(this.IngestDialog_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}

/*
 * The main window keeps one current solution, shown as a tree, and its menu handlers act on the
 * selected node: either the project found by walking up from it or the digital object on it. New
 * objects and ingests go through static helpers that call a digital library's Create,
 * addDatastream and modifyDatastream, and AddRelations writes RELS-EXT relations for a content
 * model or a collection. Any step that would drop or replace the solution first passes through
 * ConfirmSave. The thesaurus manager and credential cache live as long as the window and are
 * handed to the dialogs and annotation forms that need them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Aga.Controls.Tree;
using AVIndexer.Annotation;
using AVIndexer.DL;
using AVIndexer.Dialogs;

namespace AVIndexer
{
    /// <summary>
    /// The main window: the solution tree on the left, the annotation forms in the MDI area.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Used both to build a new RELS-EXT and to find the rdf:Description element and set
        /// rdf:about and rdf:resource in AddRelations.
        /// </summary>
        private const string RdfNamespace = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        /// <summary>
        /// Replaced only through SetSolution, so the tree model and the thesaurus manager always
        /// change together with it.
        /// </summary>
        private Solution _solution;
        /// <summary>
        /// One manager for the whole window, passed to every annotation form; AddThesaurus loads
        /// into it only a URI it does not already contain.
        /// </summary>
        private ThesaurusManager _thesaurusManager = new ThesaurusManager();
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem miFile;
        private System.Windows.Forms.ToolStripMenuItem miNewSolution;
        private System.Windows.Forms.ToolStripMenuItem miOpenSolution;
        private System.Windows.Forms.ToolStripMenuItem miSave;
        private System.Windows.Forms.ToolStripMenuItem miSaveAs;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem miExit;
        private System.Windows.Forms.ToolStripMenuItem miProject;
        private System.Windows.Forms.ToolStripMenuItem miNewProject;
        private System.Windows.Forms.ToolStripMenuItem miNewDigitalObject;
        private System.Windows.Forms.ToolStripMenuItem miIngest;
        private System.Windows.Forms.ToolStripMenuItem miAddThesaurus;
        private System.Windows.Forms.ToolStripMenuItem miRemove;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem miAnnotate;
        /// <summary>
        /// The Tag of each node is tested by type (Project, DigitalObject, DigitalResource) in the
        /// Selected properties and in RemoveSelected.
        /// </summary>
        private Aga.Controls.Tree.TreeViewAdv tvSolution;
        private Aga.Controls.Tree.NodeControls.NodeIcon nodeIcon1;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox1;
        private System.Windows.Forms.Splitter splitter1;
        /// <summary>
        /// Shared by the dialogs that open libraries, so a remembered credential is not asked
        /// again.
        /// </summary>
        private CredentialCache _credentialCache = new CredentialCache();
        /// <summary>
        /// The NewDigitalObjectDialog being shown; CreateCollection works in its Repository.
        /// </summary>
        private NewDigitalObjectDialog _newDigitalObjectDialog;

        /// <summary>
        /// Starts with an empty Solution, so _solution is never null for ConfirmSave and the menu
        /// handlers.
        /// </summary>
        public MainForm()
        {
            // Must run before SetSolution, which assigns the model of tvSolution, a control
            // created here.
            InitializeComponent();
            SetSolution(new Solution());
        }

        /// <summary>
        /// Builds the two menus and docks the tree on the left with a splitter; IsMdiContainer lets
        /// annotation forms open inside this window.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.miFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miNewSolution = new System.Windows.Forms.ToolStripMenuItem();
            this.miOpenSolution = new System.Windows.Forms.ToolStripMenuItem();
            this.miSave = new System.Windows.Forms.ToolStripMenuItem();
            this.miSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miExit = new System.Windows.Forms.ToolStripMenuItem();
            this.miProject = new System.Windows.Forms.ToolStripMenuItem();
            this.miNewProject = new System.Windows.Forms.ToolStripMenuItem();
            this.miNewDigitalObject = new System.Windows.Forms.ToolStripMenuItem();
            this.miIngest = new System.Windows.Forms.ToolStripMenuItem();
            this.miAddThesaurus = new System.Windows.Forms.ToolStripMenuItem();
            this.miRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.miAnnotate = new System.Windows.Forms.ToolStripMenuItem();
            this.tvSolution = new Aga.Controls.Tree.TreeViewAdv();
            this.nodeIcon1 = new Aga.Controls.Tree.NodeControls.NodeIcon();
            this.nodeTextBox1 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFile,
            this.miProject});
            // 
            // miFile
            // 
            this.miFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNewSolution,
            this.miOpenSolution,
            this.miSave,
            this.miSaveAs,
            this.toolStripSeparator1,
            this.miExit});
            this.miFile.Text = "&File";
            // 
            // miNewSolution
            // 
            this.miNewSolution.Text = "&Nuova soluzione";
            this.miNewSolution.Click += new System.EventHandler(this.miNewSolution_Click);
            // 
            // miOpenSolution
            // 
            this.miOpenSolution.Text = "&Apri soluzione...";
            this.miOpenSolution.Click += new System.EventHandler(this.miOpenSolution_Click);
            // 
            // miSave
            // 
            this.miSave.Text = "&Salva";
            this.miSave.Click += new System.EventHandler(this.miSave_Click);
            // 
            // miSaveAs
            // 
            this.miSaveAs.Text = "Salva con &nome...";
            this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
            // 
            // miExit
            // 
            this.miExit.Text = "&Esci";
            this.miExit.Click += new System.EventHandler(this.miExit_Click);
            // 
            // miProject
            // 
            this.miProject.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNewProject,
            this.miNewDigitalObject,
            this.miIngest,
            this.miAddThesaurus,
            this.miRemove,
            this.toolStripSeparator2,
            this.miAnnotate});
            this.miProject.Text = "&Progetto";
            // 
            // miNewProject
            // 
            this.miNewProject.Text = "&Nuovo progetto...";
            this.miNewProject.Click += new System.EventHandler(this.miNewProject_Click);
            // 
            // miNewDigitalObject
            // 
            this.miNewDigitalObject.Text = "Nuovo &oggetto digitale...";
            this.miNewDigitalObject.Click += new System.EventHandler(this.miNewDigitalObject_Click);
            // 
            // miIngest
            // 
            this.miIngest.Text = "&Carica oggetto digitale...";
            this.miIngest.Click += new System.EventHandler(this.miIngest_Click);
            // 
            // miAddThesaurus
            // 
            this.miAddThesaurus.Text = "Aggiungi &thesaurus...";
            this.miAddThesaurus.Click += new System.EventHandler(this.miAddThesaurus_Click);
            // 
            // miRemove
            // 
            this.miRemove.Text = "&Rimuovi";
            this.miRemove.Click += new System.EventHandler(this.miRemove_Click);
            // 
            // miAnnotate
            // 
            this.miAnnotate.Text = "A&nnota";
            this.miAnnotate.Click += new System.EventHandler(this.miAnnotate_Click);
            // 
            // tvSolution
            // 
            this.tvSolution.BackColor = System.Drawing.SystemColors.Window;
            this.tvSolution.Dock = System.Windows.Forms.DockStyle.Left;
            this.tvSolution.LoadOnDemand = true;
            this.tvSolution.NodeControls.Add(this.nodeIcon1);
            this.tvSolution.NodeControls.Add(this.nodeTextBox1);
            this.tvSolution.Width = 260;
            this.tvSolution.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tvSolution_MouseDoubleClick);
            // 
            // nodeIcon1
            // 
            this.nodeIcon1.DataPropertyName = "Icon";
            // 
            // nodeTextBox1
            // 
            this.nodeTextBox1.DataPropertyName = "Text";
            this.nodeTextBox1.LeftMargin = 3;
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Left;
            // 
            // MainForm
            // 
            this.IsMdiContainer = true;
            this.ClientSize = new System.Drawing.Size(1260, 760);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.tvSolution);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Text = "AVIndexer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void SetSolution(Solution solution)
        {
            _solution = solution;
            // The thesauri loaded for the previous solution are dropped, so AddThesaurus will load
            // them again for the new one instead of finding them by Contains.
            _thesaurusManager.Clear();
            // The solution itself serves as the tree's model, so assigning it rebuilds the whole
            // tree.
            tvSolution.Model = solution;
        }

        /// <summary>
        /// The project of the selected node, found by walking up from it; null if none is selected.
        /// </summary>
        private Project SelectedProject
        {
            get
            {
                // Walking up through Parent means a selected digital object or thesaurus under a
                // project still yields that project; a node with no project above it gives null.
                for (TreeNodeAdv node = tvSolution.SelectedNode; node != null; node = node.Parent)
                {
                    if (node.Tag is Project)
                        return (Project)node.Tag;
                }
                return null;
            }
        }

        /// <summary>
        /// The digital object of the selected node, or null.
        /// </summary>
        private DigitalObject SelectedDigitalObject
        {
            // The as cast gives null for project and thesaurus nodes, so only object nodes count
            // as a selection.
            get { return tvSolution.SelectedNode == null ? null : tvSolution.SelectedNode.Tag as DigitalObject; }
        }

        private bool CheckProject()
        {
            // SelectedProject walks the tree on each read; both reads here agree because nothing
            // changes between them.
            if (SelectedProject == null)
                MessageBox.Show("Seleziona un progetto", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return SelectedProject != null;
        }

        private bool CheckDigitalObject()
        {
            if (SelectedDigitalObject == null)
                MessageBox.Show("Seleziona un oggetto digitale", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return SelectedDigitalObject != null;
        }

        /// <summary>
        /// The active annotation form of the MDI area, or null.
        /// </summary>
        public new AnnotationForm ActiveForm
        {
            // Hides Form.ActiveForm; the cast gives null when there is no active MDI child or it
            // is not an AnnotationForm.
            get { return ActiveMdiChild as AnnotationForm; }
        }

        /// <summary>
        /// Asks to save a modified solution; false when the user cancels.
        /// </summary>
        private bool ConfirmSave()
        {
            // An unmodified solution needs no question.
            if (!_solution.Modified)
                return true;
            DialogResult result = MessageBox.Show("La soluzione è stata modificata. Salvare le modifiche?", Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            // Yes with a failed or cancelled Save gives false, so closing or replacing stops; No
            // gives true and drops the changes; Cancel gives false.
            if (result == DialogResult.Yes)
                return Save(false);
            return result == DialogResult.No;
        }

        private bool Save(bool askFileName)
        {
            try
            {
                // A solution never saved has no FileName, so the first Save acts as Save As.
                if (askFileName || _solution.FileName == null)
                {
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.Filter = "Soluzioni AVIndexer (*.avs)|*.avs|Tutti i file (*.*)|*.*";
                    // Closing the dialog without OK returns false, which ConfirmSave passes on as
                    // a cancel.
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                        return false;
                    _solution.Save(dlg.FileName);
                }
                else
                {
                    _solution.Save();
                }
            }
            catch (Exception ex)
            {
                // Any save error is shown and reported as false, so FormClosing keeps the window
                // open.
                MessageBox.Show(ex.Message, "Salva soluzione", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        internal void OpenSolution(string fileName)
        {
            // Loading into a fresh Solution and swapping it in only after Load succeeds leaves the
            // current solution, tree and thesauri as they were when Load throws.
            Solution solution = new Solution();
            try
            {
                solution.Load(fileName);
                SetSolution(solution);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Apri soluzione", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        internal void AddThesaurus(Project project, string fileName)
        {
            // A local path becomes a file URI, the key looked up in the manager; when loading, uri
            // is replaced by the one Load returns.
            Uri uri = new Uri(fileName);
            try
            {
                // An already loaded thesaurus is not read again, yet the project still gets a
                // reference to it below.
                if (!_thesaurusManager.Contains(uri))
                    uri = _thesaurusManager.Load(fileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Il file '{0}' non è un thesaurus valido:\n{1}", fileName, ex.Message), "Aggiungi thesaurus", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Reached only when the thesaurus is loaded or already present; an unreadable file
            // returns above without touching the project.
            project.AddThesaurus(new DigitalResource(uri.AbsoluteUri));
        }

        internal void RemoveSelected()
        {
            if (tvSolution.SelectedNode == null)
                return;
            // The kind of the Tag picks the removal; any other kind of node does nothing.
            object item = tvSolution.SelectedNode.Tag;
            // For a project node the walk in SelectedProject starts at the node itself, so project
            // is that same project.
            Project project = SelectedProject;
            if (item is Project)
            {
                // The project is taken out of the list and then ProjectRemoved is called on the
                // solution; both calls are made here.
                _solution.ProjectList.Remove(project);
                _solution.ProjectRemoved(project);
            }
            else if (item is DigitalObject)
            {
                project.RemoveDigitalObject((DigitalObject)item);
            }
            else if (item is DigitalResource)
            {
                project.RemoveThesaurus((DigitalResource)item);
            }
        }

        /// <summary>
        /// Creates the object in the library, with RELS-EXT where a content model or a collection
        /// is given, and adds it to the project.
        /// </summary>
        internal static DigitalObject NewDigitalObject(Project project, IDigitalLibrary library, string pid, string label, string contentModel, string collection)
        {
            // Create chooses the PID when pid is empty (for FileSystemRepository the first free
            // PIDNamespace:n) and throws when the object exists, leaving the project unchanged.
            DigitalObject digitalObject = library.Create(pid, label);
            // RELS-EXT is written only when at least one relation is given; AddRelations skips the
            // empty one.
            if (!String.IsNullOrEmpty(contentModel) || !String.IsNullOrEmpty(collection))
                AddRelations(library, digitalObject, contentModel, collection);
            // Added only after the library calls succeed; when AddRelations throws, the object
            // stays in the library but not in the project.
            project.AddDigitalObject(digitalObject);
            return digitalObject;
        }

        /// <summary>
        /// The dialog of "Nuova collezione...": the collection is made in the Repository of the
        /// NewDigitalObjectDialog being shown; true when one was made.
        /// </summary>
        public bool CreateCollection()
        {
            // _newDigitalObjectDialog is set only while miNewDigitalObject_Click shows its dialog,
            // and its Repository is not an IDigitalLibrary until a library is open there;
            // otherwise the message is shown.
            IDigitalLibrary library = _newDigitalObjectDialog == null ? null : _newDigitalObjectDialog.Repository as IDigitalLibrary;
            if (library == null)
            {
                MessageBox.Show("Apri prima l'archivio", "Nuova collezione", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            NewCollectionDialog dlg = new NewCollectionDialog();
            dlg.Repository = library;
            // Owned by the new-object dialog, so it opens over that dialog rather than the main
            // window.
            if (dlg.ShowDialog(_newDigitalObjectDialog) != DialogResult.OK)
                return false;
            try
            {
                // Any failure while creating the collection is shown and reported as false.
                IngestDialog.CreateCollection(library, dlg);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Nuova collezione", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Creates the object in the library and adds each selected mapping with the control group
        /// of its first letter: M with the content read from NewUrl, R and E with NewUrl as the
        /// location. A datastream the new object already has, such as DC, is modified instead.
        /// Then the membership of the collection, when one is given.
        /// </summary>
        internal static DigitalObject Ingest(IDigitalLibrary library, string pid, string label, IEnumerable<IngestDialog.UriMapping> mappings, string collectionId)
        {
            // The list is read once, right after Create, so it holds the datastreams the new
            // object was created with, such as DC.
            DigitalObject digitalObject = library.Create(pid, label);
            List<DataStream> dataStreams = digitalObject.DataStreamList;
            // One client serves every download; ResponseHeaders then hold the headers of the
            // latest DownloadData.
            using (WebClient client = new WebClient())
            {
                foreach (IngestDialog.UriMapping mapping in mappings)
                {
                    if (!mapping.Selected)
                        continue;
                    // Only the first character of ControlGroup is compared; whatever follows it is
                    // ignored.
                    string controlGroup = mapping.ControlGroup.Substring(0, 1);
                    // A datastream the object already has is overwritten with the downloaded bytes
                    // whatever its group, because addDatastream fails on an existing id, as
                    // FileSystemRepository and Fedora both do.
                    if (HasDataStream(dataStreams, mapping.Id))
                    {
                        library.modifyDatastream(digitalObject.Id, mapping.Id, client.DownloadData(mapping.NewUrl));
                    }
                    else if (controlGroup == FedoraRepository.ControlGroupManaged)
                    {
                        // Downloading here lets the Content-Type of this same response become the
                        // datastream's MIME type.
                        byte[] content = client.DownloadData(mapping.NewUrl);
                        library.addDatastream(digitalObject.Id, mapping.Id, controlGroup, null, null, mapping.Id, true,
                            FedoraRepository.StateActive, null, FedoraRepository.ChecksumTypeDisable, null,
                            client.ResponseHeaders["Content-Type"],
                            String.Format("Datastream {0} aggiunto tramite AVIndexer", mapping.Id), content);
                    }
                    else
                    {
                        // Other groups pass only the location with null content;
                        // FileSystemRepository, for one, then downloads from dsLocation itself.
                        library.addDatastream(digitalObject.Id, mapping.Id, controlGroup, mapping.NewUrl, null, mapping.Id, true,
                            FedoraRepository.StateActive, null, FedoraRepository.ChecksumTypeDisable, null, null,
                            String.Format("Datastream {0} aggiunto tramite AVIndexer", mapping.Id), null);
                    }
                }
            }
            // Only membership is written here, never a content model; no collection means no
            // RELS-EXT change.
            if (!String.IsNullOrEmpty(collectionId))
                AddRelations(library, digitalObject, null, collectionId);
            return digitalObject;
        }

        /// <summary>
        /// Writes hasModel and isMemberOfCollection, each where given, into the object's RELS-EXT:
        /// added to the one it has, else in a new one.
        /// </summary>
        internal static void AddRelations(IDigitalLibrary library, DigitalObject digitalObject, string contentModel, string collection)
        {
            // The subject is the object's Fedora URI, e.g. PID changeme:3 gives
            // info:fedora/changeme:3; model and collection ids get the same prefix below.
            string about = "info:fedora/" + digitalObject.Id;
            // Decides between modifying and adding, since modifyDatastream needs an existing
            // datastream and addDatastream refuses one.
            bool exists = HasDataStream(digitalObject.DataStreamList, "RELS-EXT");
            XmlDocument document = new XmlDocument();
            // An existing RELS-EXT is parsed so its statements are kept and the new ones appended;
            // otherwise a minimal RDF with an empty Description is built.
            document.LoadXml(exists ? library.GetDataStreamContent(digitalObject.Id, "RELS-EXT")
                : String.Format("<rdf:RDF xmlns:rdf=\"{0}\">\n<rdf:Description rdf:about=\"{1}\"></rdf:Description>\n</rdf:RDF>", RdfNamespace, about));
            XmlElement description = (XmlElement)document.GetElementsByTagName("Description", RdfNamespace)[0];
            // Set again so an existing Description is also about this object.
            description.SetAttribute("about", RdfNamespace, about);
            // Each row holds the element name, its namespace and the target id; a row whose id is
            // null or empty is skipped.
            string[,] relations = {
                { "hasModel", "info:fedora/fedora-system:def/model#", contentModel },
                { "isMemberOfCollection", "info:fedora/fedora-system:def/relations-external#", collection } };
            for (int i = 0; i < relations.GetLength(0); i++)
            {
                if (String.IsNullOrEmpty(relations[i, 2]))
                    continue;
                // E.g. collection demo:c1 gives isMemberOfCollection in the relations-external
                // namespace with rdf:resource info:fedora/demo:c1; an identical relation already
                // present is appended again, not merged.
                XmlElement relation = document.CreateElement(relations[i, 0], relations[i, 1]);
                relation.SetAttribute("resource", RdfNamespace, "info:fedora/" + relations[i, 2]);
                description.AppendChild(relation);
            }
            // UTF8.GetBytes writes no byte order mark, only the document's text.
            byte[] content = Encoding.UTF8.GetBytes(document.OuterXml);
            if (exists)
                library.modifyDatastream(digitalObject.Id, "RELS-EXT", content);
            else
                library.addDatastream(digitalObject.Id, "RELS-EXT", FedoraRepository.ControlGroupXml, null, null,
                    "RDF Statements about this object", true, FedoraRepository.StateActive, null,
                    FedoraRepository.ChecksumTypeDisable, null, "text/xml", "Datastream RELS-EXT aggiunto tramite AVIndexer", content);
        }

        /// <summary>
        /// Ids compare by ordinal, case-sensitive string equality.
        /// </summary>
        private static bool HasDataStream(List<DataStream> dataStreams, string id)
        {
            foreach (DataStream dataStream in dataStreams)
            {
                if (dataStream.Id == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Opens an annotation form on the selected digital object.
        /// </summary>
        internal void AnnotateSelected()
        {
            if (!CheckDigitalObject())
                return;
            DigitalObject digitalObject = SelectedDigitalObject;
            try
            {
                // The wait cursor covers the form's Open; finally restores it even when Open
                // throws.
                Cursor = Cursors.WaitCursor;
                AnnotationForm form = new AnnotationForm(digitalObject, SelectedProject, _thesaurusManager, _credentialCache);
                // When Open returns false the form is disposed and never shown.
                if (form.Open())
                {
                    form.MdiParent = this;
                    form.Show();
                }
                else
                {
                    form.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any exception while creating or opening the form is reported with the object's
                // text.
                MessageBox.Show(String.Format("Impossibile annotare '{0}':\n{1}", digitalObject.Text, ex.Message), "Annota", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// A small dialog asking a name and, when types are given, a type; returns the type's index.
        /// </summary>
        private int AskName(string title, string[] types, ref string name)
        {
            // Returns -1 for a cancel or a blank name, leaving name unchanged; otherwise name is
            // set to the trimmed text.
            InputDialog dlg = new InputDialog();
            dlg.Text = title;
            dlg.Value = name;
            if (types != null)
                dlg.SetTypes(types);
            if (dlg.ShowDialog(this) != DialogResult.OK || dlg.Value.Trim().Length == 0)
                return -1;
            name = dlg.Value.Trim();
            // With no types given, callers only test this for >= 0.
            return dlg.TypeIndex;
        }

        #region Menu
        private void miNewSolution_Click(object sender, EventArgs e)
        {
            string name = "";
            // ConfirmSave runs first, so cancelling the save prompt never shows the name dialog.
            if (ConfirmSave() && AskName("Nuova soluzione", null, ref name) >= 0)
            {
                Solution solution = new Solution();
                solution.Name = name;
                SetSolution(solution);
            }
        }

        private void miOpenSolution_Click(object sender, EventArgs e)
        {
            if (!ConfirmSave())
                return;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Soluzioni AVIndexer (*.avs)|*.avs|Tutti i file (*.*)|*.*";
            // OpenSolution replaces the solution only when the file loads.
            if (dlg.ShowDialog(this) == DialogResult.OK)
                OpenSolution(dlg.FileName);
        }

        private void miSave_Click(object sender, EventArgs e)
        {
            Save(false);
        }

        private void miSaveAs_Click(object sender, EventArgs e)
        {
            Save(true);
        }

        private void miExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every way of closing, menu Esc included since it calls Close, passes through
            // ConfirmSave; a cancel keeps the window open.
            e.Cancel = !ConfirmSave();
        }

        private void miNewProject_Click(object sender, EventArgs e)
        {
            string name = "";
            // Parallel to the labels on the next line: index 0 is the local file system, 1 Fedora
            // Commons; AskName's index picks from it.
            string[] types = new string[] { Project.LocalFileSystem, Project.FedoraCommonsDigitalLibrary };
            int type = AskName("Nuovo progetto", new string[] { "File system locale", "Fedora Commons" }, ref name);
            if (type >= 0)
            {
                Project project = new Project(_solution);
                project.Name = name;
                project.Type = types[type];
                _solution.AddProject(project);
            }
        }

        private void miNewDigitalObject_Click(object sender, EventArgs e)
        {
            if (!CheckProject())
                return;
            Project project = SelectedProject;
            NewDigitalObjectDialog dlg = new NewDigitalObjectDialog();
            dlg.CredentialCache = _credentialCache;
            // Any project type other than Fedora gets the file-system dialog.
            dlg.DigitalLibraryType = project.Type == Project.FedoraCommonsDigitalLibrary ? FedoraRepository.Label : FileSystemRepository.Label;
            // Held only while the dialog is shown and cleared right after, so CreateCollection
            // never works in a closed dialog's library.
            _newDigitalObjectDialog = dlg;
            DialogResult result = dlg.ShowDialog(this);
            _newDigitalObjectDialog = null;
            if (result != DialogResult.OK)
                return;
            try
            {
                // Null when the dialog's library was not opened there.
                IDigitalLibrary library = dlg.Repository as IDigitalLibrary;
                // OK does not need the Apri button for a folder: the library is opened here.
                if (library == null)
                {
                    FileSystemRepository repository = new FileSystemRepository();
                    repository.Open(dlg.Url.LocalPath);
                    library = repository;
                }
                // Trimmed values; an empty PID lets Create choose one.
                NewDigitalObject(project, library, dlg.PID.Trim(), dlg.Label.Trim(), dlg.ContentModel, dlg.Collection);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Nuovo oggetto digitale", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void miIngest_Click(object sender, EventArgs e)
        {
            if (!CheckDigitalObject())
                return;
            DigitalObject digitalObject = SelectedDigitalObject;
            IngestDialog dlg = new IngestDialog();
            dlg.DigitalObject = digitalObject;
            dlg.CredentialCache = _credentialCache;
            if (dlg.ShowDialog(this) != DialogResult.OK)
                return;
            try
            {
                // The object goes into the library chosen in the dialog and is not added to any
                // project; only its PID is reported.
                DigitalObject ingested = Ingest(dlg.DigitalLibrary, dlg.DigitalObjectId, dlg.DigitalObjectLabel, dlg.DataStreamMapping.Values, dlg.CollectionId);
                MessageBox.Show(String.Format("Oggetto digitale '{0}' caricato", ingested.Id), "Carica oggetto digitale", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Carica oggetto digitale", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void miAddThesaurus_Click(object sender, EventArgs e)
        {
            if (!CheckProject())
                return;
            Project project = SelectedProject;
            OpenFileDialog dlg = new OpenFileDialog();
            // The filter only narrows the dialog; AddThesaurus still rejects a file that does not
            // load.
            dlg.Filter = "Thesaurus SKOS (*.rdf;*.xml;*.skos)|*.rdf;*.xml;*.skos|Tutti i file (*.*)|*.*";
            if (dlg.ShowDialog(this) == DialogResult.OK)
                AddThesaurus(project, dlg.FileName);
        }

        private void miRemove_Click(object sender, EventArgs e)
        {
            RemoveSelected();
        }

        private void miAnnotate_Click(object sender, EventArgs e)
        {
            AnnotateSelected();
        }

        private void tvSolution_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Double-clicking a project or thesaurus node does nothing, with no "select an object"
            // message.
            if (SelectedDigitalObject != null)
                AnnotateSelected();
        }
        #endregion
    }
}

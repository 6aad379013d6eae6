using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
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
        private Solution _solution;
        private ThesaurusManager _thesaurusManager = new ThesaurusManager();
        private TreeViewAdv tvSolution;
        private MenuStrip menuStrip;
        /// <summary>
        /// Shared by the dialogs that open libraries, so a remembered credential is not asked
        /// again.
        /// </summary>
        private CredentialCache _credentialCache = new CredentialCache();
        /// <summary>
        /// The NewDigitalObjectDialog being shown; CreateCollection works in its Repository.
        /// </summary>
        private NewDigitalObjectDialog _newDigitalObjectDialog;

        public MainForm()
        {
            InitializeComponent();
            SetSolution(new Solution());
        }

        private void InitializeComponent()
        {
            menuStrip = new MenuStrip();
            ToolStripMenuItem miFile = new ToolStripMenuItem("&File");
            miFile.DropDownItems.Add("&Nuova soluzione", null, miNewSolution_Click);
            miFile.DropDownItems.Add("&Apri soluzione...", null, miOpenSolution_Click);
            miFile.DropDownItems.Add("&Salva", null, miSave_Click);
            miFile.DropDownItems.Add("Salva con &nome...", null, miSaveAs_Click);
            miFile.DropDownItems.Add(new ToolStripSeparator());
            miFile.DropDownItems.Add("&Esci", null, miExit_Click);
            ToolStripMenuItem miProject = new ToolStripMenuItem("&Progetto");
            miProject.DropDownItems.Add("&Nuovo progetto...", null, miNewProject_Click);
            miProject.DropDownItems.Add("Nuovo &oggetto digitale...", null, miNewDigitalObject_Click);
            miProject.DropDownItems.Add("&Carica oggetto digitale...", null, miIngest_Click);
            miProject.DropDownItems.Add("Aggiungi &thesaurus...", null, miAddThesaurus_Click);
            miProject.DropDownItems.Add("&Rimuovi", null, miRemove_Click);
            miProject.DropDownItems.Add(new ToolStripSeparator());
            miProject.DropDownItems.Add("A&nnota", null, miAnnotate_Click);
            menuStrip.Items.Add(miFile);
            menuStrip.Items.Add(miProject);

            tvSolution = new TreeViewAdv();
            tvSolution.Dock = DockStyle.Left;
            tvSolution.Width = 260;
            tvSolution.BackColor = SystemColors.Window;
            tvSolution.LoadOnDemand = true;
            NodeIcon nodeIcon = new NodeIcon();
            nodeIcon.DataPropertyName = "Icon";
            NodeTextBox nodeTextBox = new NodeTextBox();
            nodeTextBox.DataPropertyName = "Text";
            nodeTextBox.LeftMargin = 3;
            tvSolution.MouseDoubleClick += new MouseEventHandler(tvSolution_MouseDoubleClick);
            tvSolution.NodeControls.Add(nodeIcon);
            tvSolution.NodeControls.Add(nodeTextBox);
            Splitter splitter = new Splitter();
            splitter.Dock = DockStyle.Left;

            IsMdiContainer = true;
            ClientSize = new Size(1260, 760);
            Controls.Add(splitter);
            Controls.Add(tvSolution);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            Text = "AVIndexer";
            FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
        }

        private void SetSolution(Solution solution)
        {
            _solution = solution;
            _thesaurusManager.Clear();
            tvSolution.Model = solution;
        }

        /// <summary>
        /// The project of the selected node, found by walking up from it; null if none is selected.
        /// </summary>
        private Project SelectedProject
        {
            get
            {
                for (TreeNodeAdv node = tvSolution.SelectedNode; node != null; node = node.Parent)
                {
                    if (node.Tag is Project)
                        return (Project)node.Tag;
                }
                return null;
            }
        }

        /// <summary>
        /// The active annotation form of the MDI area, or null.
        /// </summary>
        public new AnnotationForm ActiveForm
        {
            get { return ActiveMdiChild as AnnotationForm; }
        }

        /// <summary>
        /// Asks to save a modified solution; false when the user cancels.
        /// </summary>
        private bool ConfirmSave()
        {
            if (!_solution.Modified)
                return true;
            DialogResult result = MessageBox.Show("La soluzione è stata modificata. Salvare le modifiche?", Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
                return Save(false);
            return result == DialogResult.No;
        }

        private bool Save(bool askFileName)
        {
            try
            {
                if (askFileName || _solution.FileName == null)
                {
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.Filter = "Soluzioni AVIndexer (*.avs)|*.avs|Tutti i file (*.*)|*.*";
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
                MessageBox.Show(ex.Message, "Salva soluzione", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        internal void OpenSolution(string fileName)
        {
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
            Uri uri = new Uri(fileName);
            try
            {
                if (!_thesaurusManager.Contains(uri))
                    uri = _thesaurusManager.Load(fileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Il file '{0}' non è un thesaurus valido:\n{1}", fileName, ex.Message), "Aggiungi thesaurus", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            project.AddThesaurus(new DigitalResource(uri.AbsoluteUri));
        }

        internal void RemoveSelected()
        {
            if (tvSolution.SelectedNode == null)
                return;
            object item = tvSolution.SelectedNode.Tag;
            Project project = SelectedProject;
            if (item is Project)
            {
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
            DigitalObject digitalObject = library.Create(pid, label);
            if (!String.IsNullOrEmpty(contentModel) || !String.IsNullOrEmpty(collection))
                AddRelations(library, digitalObject, contentModel, collection);
            project.AddDigitalObject(digitalObject);
            return digitalObject;
        }

        /// <summary>
        /// The dialog of "Nuova collezione...": the collection is made in the Repository of the
        /// NewDigitalObjectDialog being shown; true when one was made.
        /// </summary>
        public bool CreateCollection()
        {
            IDigitalLibrary library = _newDigitalObjectDialog == null ? null : _newDigitalObjectDialog.Repository as IDigitalLibrary;
            if (library == null)
            {
                MessageBox.Show("Apri prima l'archivio", "Nuova collezione", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            NewCollectionDialog dlg = new NewCollectionDialog();
            dlg.Repository = library;
            if (dlg.ShowDialog(_newDigitalObjectDialog) != DialogResult.OK)
                return false;
            try
            {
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
            DigitalObject digitalObject = library.Create(pid, label);
            List<DataStream> dataStreams = digitalObject.DataStreamList;
            using (WebClient client = new WebClient())
            {
                foreach (IngestDialog.UriMapping mapping in mappings)
                {
                    if (!mapping.Selected)
                        continue;
                    string controlGroup = mapping.ControlGroup.Substring(0, 1);
                    if (dataStreams.Exists(d => d.Id == mapping.Id))
                    {
                        library.modifyDatastream(digitalObject.Id, mapping.Id, client.DownloadData(mapping.NewUrl));
                    }
                    else if (controlGroup == FedoraRepository.ControlGroupManaged)
                    {
                        byte[] content = client.DownloadData(mapping.NewUrl);
                        library.addDatastream(digitalObject.Id, mapping.Id, controlGroup, null, null, mapping.Id, true,
                            FedoraRepository.StateActive, null, FedoraRepository.ChecksumTypeDisable, null,
                            client.ResponseHeaders["Content-Type"],
                            String.Format("Datastream {0} aggiunto tramite AVIndexer", mapping.Id), content);
                    }
                    else
                    {
                        library.addDatastream(digitalObject.Id, mapping.Id, controlGroup, mapping.NewUrl, null, mapping.Id, true,
                            FedoraRepository.StateActive, null, FedoraRepository.ChecksumTypeDisable, null, null,
                            String.Format("Datastream {0} aggiunto tramite AVIndexer", mapping.Id), null);
                    }
                }
            }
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
            const string rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
            string about = "info:fedora/" + digitalObject.Id;
            bool exists = digitalObject.DataStreamList.Exists(d => d.Id == "RELS-EXT");
            XmlDocument document = new XmlDocument();
            document.LoadXml(exists ? library.GetDataStreamContent(digitalObject.Id, "RELS-EXT")
                : String.Format("<rdf:RDF xmlns:rdf=\"{0}\">\n<rdf:Description rdf:about=\"{1}\"></rdf:Description>\n</rdf:RDF>", rdf, about));
            XmlElement description = (XmlElement)document.GetElementsByTagName("Description", rdf)[0];
            description.SetAttribute("about", rdf, about);
            string[,] relations = {
                { "hasModel", "info:fedora/fedora-system:def/model#", contentModel },
                { "isMemberOfCollection", "info:fedora/fedora-system:def/relations-external#", collection } };
            for (int i = 0; i < relations.GetLength(0); i++)
            {
                if (String.IsNullOrEmpty(relations[i, 2]))
                    continue;
                XmlElement relation = document.CreateElement(relations[i, 0], relations[i, 1]);
                relation.SetAttribute("resource", rdf, "info:fedora/" + relations[i, 2]);
                description.AppendChild(relation);
            }
            byte[] content = Encoding.UTF8.GetBytes(document.OuterXml);
            if (exists)
                library.modifyDatastream(digitalObject.Id, "RELS-EXT", content);
            else
                library.addDatastream(digitalObject.Id, "RELS-EXT", FedoraRepository.ControlGroupXml, null, null,
                    "RDF Statements about this object", true, FedoraRepository.StateActive, null,
                    FedoraRepository.ChecksumTypeDisable, null, "text/xml", "Datastream RELS-EXT aggiunto tramite AVIndexer", content);
        }

        /// <summary>
        /// Opens an annotation form on the selected digital object.
        /// </summary>
        internal void AnnotateSelected()
        {
            DigitalObject digitalObject = tvSolution.SelectedNode == null ? null : tvSolution.SelectedNode.Tag as DigitalObject;
            if (digitalObject == null)
            {
                MessageBox.Show("Seleziona un oggetto digitale", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            try
            {
                Cursor = Cursors.WaitCursor;
                AnnotationForm form = new AnnotationForm(digitalObject, SelectedProject, _thesaurusManager, _credentialCache);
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
            Form dlg = new Form();
            dlg.Text = title;
            dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.MinimizeBox = dlg.MaximizeBox = dlg.ShowInTaskbar = false;
            dlg.ClientSize = new Size(360, types == null ? 80 : 110);
            Label lblName = new Label { Text = "Nome", Location = new Point(10, 13), AutoSize = true };
            TextBox tbName = new TextBox { Text = name, Location = new Point(60, 10), Width = 290 };
            ComboBox cbType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(60, 40), Width = 290 };
            Button btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(194, dlg.ClientSize.Height - 32) };
            Button btnCancel = new Button { Text = "Annulla", DialogResult = DialogResult.Cancel, Location = new Point(275, dlg.ClientSize.Height - 32) };
            dlg.Controls.AddRange(new Control[] { lblName, tbName, btnOk, btnCancel });
            if (types != null)
            {
                cbType.Items.AddRange(types);
                cbType.SelectedIndex = 0;
                dlg.Controls.Add(new Label { Text = "Tipo", Location = new Point(10, 43), AutoSize = true });
                dlg.Controls.Add(cbType);
            }
            dlg.AcceptButton = btnOk;
            dlg.CancelButton = btnCancel;
            if (dlg.ShowDialog(this) != DialogResult.OK || tbName.Text.Trim().Length == 0)
                return -1;
            name = tbName.Text.Trim();
            return Math.Max(cbType.SelectedIndex, 0);
        }

        #region Menu
        private void miNewSolution_Click(object sender, EventArgs e)
        {
            string name = "";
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
            e.Cancel = !ConfirmSave();
        }

        private void miNewProject_Click(object sender, EventArgs e)
        {
            string name = "";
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
            Project project = SelectedProject;
            if (project == null)
            {
                MessageBox.Show("Seleziona un progetto", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            NewDigitalObjectDialog dlg = new NewDigitalObjectDialog();
            dlg.CredentialCache = _credentialCache;
            dlg.DigitalLibraryType = project.Type == Project.FedoraCommonsDigitalLibrary ? FedoraRepository.Label : FileSystemRepository.Label;
            _newDigitalObjectDialog = dlg;
            DialogResult result = dlg.ShowDialog(this);
            _newDigitalObjectDialog = null;
            if (result != DialogResult.OK)
                return;
            try
            {
                IDigitalLibrary library = dlg.Repository as IDigitalLibrary;
                // OK does not need the Apri button for a folder: the library is opened here.
                if (library == null)
                {
                    FileSystemRepository repository = new FileSystemRepository();
                    repository.Open(dlg.Url.LocalPath);
                    library = repository;
                }
                NewDigitalObject(project, library, dlg.PID.Trim(), dlg.Label.Trim(), dlg.ContentModel, dlg.Collection);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Nuovo oggetto digitale", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void miIngest_Click(object sender, EventArgs e)
        {
            DigitalObject digitalObject = tvSolution.SelectedNode == null ? null : tvSolution.SelectedNode.Tag as DigitalObject;
            if (digitalObject == null)
            {
                MessageBox.Show("Seleziona un oggetto digitale", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            IngestDialog dlg = new IngestDialog();
            dlg.DigitalObject = digitalObject;
            dlg.CredentialCache = _credentialCache;
            if (dlg.ShowDialog(this) != DialogResult.OK)
                return;
            try
            {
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
            Project project = SelectedProject;
            if (project == null)
            {
                MessageBox.Show("Seleziona un progetto", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            OpenFileDialog dlg = new OpenFileDialog();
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
            if (tvSolution.SelectedNode != null && tvSolution.SelectedNode.Tag is DigitalObject)
                AnnotateSelected();
        }
        #endregion
    }
}

/*
 * Tests the two digital library kinds, a folder-based repository and a Fedora repository reached
 * over HTTP, through the calls the application makes. These calls create collections and objects,
 * ingest one object's datastreams into another library, and drive the ingest and new-object
 * dialogs. FedoraFixture starts one server that every test in the class shares, so each test uses
 * its own PIDs. Helpers build collections through NewCollectionDialog, write content models, read
 * RELS-EXT statements back as strings, and call private dialog handlers by reflection with a null
 * sender.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using AVIndexer;
using AVIndexer.DL;
using AVIndexer.Dialogs;
using Aga.Controls.Tree;
using Xunit;

namespace AVIndexer.Tests
{
    /// <summary>
    /// The stand-in Fedora server, started in-process on a free port with a temporary data folder.
    /// </summary>
    public class FedoraFixture : TestHelpers
    {
        public const string User = "fedoraAdmin";
        public const string Password = "segreta";
        public readonly FedoraServer.Server Server;
        public readonly Uri Url;

        public FedoraFixture()
        {
            // The server takes a free port, a data folder and the admin credentials. BaseUrl is
            // read only after Start.
            Server = new FedoraServer.Server(FreePort(), TempFolder(), User, Password);
            Server.Start();
            Url = new Uri(Server.BaseUrl);
        }

        /// <summary>
        /// Each call returns a new repository, opened with the fixture's credentials.
        /// </summary>
        public FedoraRepository Open()
        {
            FedoraRepository fedora = new FedoraRepository();
            fedora.Open(Url, User, Password);
            return fedora;
        }

        public override void Dispose()
        {
            // The server is stopped before the base cleanup runs.
            Server.Stop();
            base.Dispose();
        }
    }

    /// <summary>
    /// The class fixture is built once and shared by every test here. Objects that one test creates
    /// therefore stay on the server for the tests that follow.
    /// </summary>
    public class DigitalLibraryTests : TestHelpers, IClassFixture<FedoraFixture>
    {
        private readonly FedoraFixture _fedora;

        public DigitalLibraryTests(FedoraFixture fedora)
        {
            _fedora = fedora;
        }

        /// <summary>
        /// Runs a private instance handler the way a click would, with a null sender and
        /// EventArgs.Empty. It needs a non-public method of exactly that name that takes two
        /// parameters.
        /// </summary>
        private static void Call(object o, string name)
        {
            o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Fills the dialog's fields as a user would and lets IngestDialog.CreateCollection build
        /// the collection from them. The Italian description is the title with "Descrizione di " in
        /// front.
        /// </summary>
        private static IDigitalObject NewCollection(IDigitalLibrary library, string id, string title)
        {
            NewCollectionDialog dlg = new NewCollectionDialog();
            dlg.Id = id;
            dlg.Label = title;
            dlg.TitleIt = title;
            dlg.DescriptionIt = "Descrizione di " + title;
            return IngestDialog.CreateCollection(library, dlg);
        }

        /// <summary>
        /// The statements of a RELS-EXT as "namespace#predicate object".
        /// </summary>
        private static string[] Relations(string relsExt)
        {
            // By default XmlDocument drops whitespace-only text on load, so indented RDF still
            // gives only elements below.
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.LoadXml(relsExt);
            // The root's first child must be the rdf:Description and must hold only elements, or
            // the cast fails. Because the namespaces end in '#', joining namespace and local name
            // gives, for example, "info:fedora/fedora-system:def/model#hasModel
            // info:fedora/av:CModel".
            return document.DocumentElement.FirstChild.ChildNodes.Cast<System.Xml.XmlElement>()
                .Select(e => e.NamespaceURI + e.LocalName + " " + e.GetAttribute("resource", "http://www.w3.org/1999/02/22-rdf-syntax-ns#")).ToArray();
        }

        /// <summary>
        /// Start of a membership statement as Relations prints it; a collection PID is appended to
        /// it.
        /// </summary>
        private const string MemberOf = "info:fedora/fedora-system:def/relations-external#isMemberOfCollection info:fedora/";

        /// <summary>
        /// Turns pid into a content model by giving it an inline XML RELS-EXT that says it has the
        /// ContentModel-3.0 model. The tests then find it in GetModelList.
        /// </summary>
        private static void NewContentModel(FedoraRepository fedora, string pid)
        {
            fedora.Create(pid, "Modello " + pid);
            byte[] rels = Encoding.UTF8.GetBytes("<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"><rdf:Description rdf:about=\"info:fedora/" + pid + "\">" +
                "<hasModel xmlns=\"info:fedora/fedora-system:def/model#\" rdf:resource=\"info:fedora/fedora-system:ContentModel-3.0\"/></rdf:Description></rdf:RDF>");
            fedora.addDatastream(pid, "RELS-EXT", FedoraRepository.ControlGroupXml, null, null, "RELS-EXT", true, FedoraRepository.StateActive, null, FedoraRepository.ChecksumTypeDisable, null, "text/xml", null, rels);
        }

        private static Project NewProject()
        {
            Solution solution = new Solution();
            // The tree view is what listens to the solution; a test stands in for it.
            solution.StructureChanged += delegate { };
            Project project = new Project(solution);
            solution.AddProject(project);
            return project;
        }

        [Fact]
        public void FileSystemLibraryKeepsObjectsCollectionsAndDatastreamsInFolders()
        {
            string root = TempFolder();
            FileSystemRepository library = new FileSystemRepository();
            library.Open(root);

            IDigitalObject collection = NewCollection(library, "coll:1", "Interviste");
            // Each object is a folder named by its PID, and a new collection holds the files DC,
            // PREVIEW and RELS-EXT. The ordinal sort keeps the comparison independent of the order
            // GetFiles returns.
            Assert.Equal(new[] { "DC", "PREVIEW", "RELS-EXT" }, Directory.GetFiles(Path.Combine(root, "coll:1")).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Contains("<dc:type>collection</dc:type>", library.GetDataStreamContent("coll:1", "DC"));
            DigitalObject listed = library.GetCollectionList().Single();
            Assert.Equal(new[] { "coll:1", "Interviste" }, new[] { listed.Id, listed.Label });

            Project project = NewProject();
            // Creates the object in the library with no model and as a member of the collection,
            // and adds it to the project. The object's Uri is its folder.
            DigitalObject o = MainForm.NewDigitalObject(project, library, "demo:1", "Intervista 1", null, collection.Id);
            Assert.Same(o, project.DigitalObjectList.Single());
            Assert.Equal("Intervista 1", library.Get("demo:1").Label);
            Assert.Equal(new Uri(Path.Combine(root, "demo:1")), o.Uri);
            Assert.Equal(new[] { MemberOf + "coll:1" }, Relations(library.GetDataStreamContent("demo:1", "RELS-EXT")));

            // A managed datastream's bytes land in a file in the object's folder. The
            // DigitalObject obtained earlier lists it without being fetched again.
            library.addDatastream("demo:1", "video.mp4", "M", null, null, "video", true, "A", null, "DISABLED", null, "video/mp4", null, new byte[] { 1, 2, 3 });
            DataStream video = o.DataStreamList.Single(d => d.Id == "video.mp4");
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(video.Uri.LocalPath));
            // A plain object has no PREVIEW, unlike a collection.
            Assert.Equal(new[] { "DC", "RELS-EXT", "video.mp4" }, o.DataStreamList.Select(d => d.Id));

            // An empty PID makes the library choose one, here "changeme:1".
            Assert.Equal("changeme:1", library.Create("", "Senza PID").Id);
            library.Delete("demo:1");
            Assert.Null(library.Get("demo:1"));
        }

        [Fact]
        public void FedoraLibraryWorksThroughTheStandInServer()
        {
            // A wrong password already fails in Open, with UnauthorizedAccessException.
            Assert.Throws<UnauthorizedAccessException>(() => new FedoraRepository().Open(_fedora.Url, FedoraFixture.User, "sbagliata"));
            FedoraRepository fedora = _fedora.Open();

            NewContentModel(fedora, "av:CModel");
            IAVModel listedModel = fedora.GetModelList().Single(m => m.Id == "av:CModel");

            // An empty id lets the server assign a PID that starts with "changeme:".
            IDigitalObject collection = NewCollection(fedora, "", "Archivio orale");
            Assert.StartsWith("changeme:", collection.Id);
            Assert.Contains(collection.Id, fedora.GetCollectionList().Select(c => c.Id));

            Project project = NewProject();
            // When a model id is given, the RELS-EXT lists hasModel before the membership. The
            // object's Uri is the base URL plus "/objects/" and the PID. A datastream's Uri adds
            // "/datastreams/{id}/content" to that.
            DigitalObject o = MainForm.NewDigitalObject(project, fedora, "av:1", "Intervista 1", listedModel.Id, collection.Id);
            Assert.Equal(new Uri(_fedora.Url + "/objects/av:1"), o.Uri);
            Assert.Equal("Intervista 1", fedora.Get("av:1").Label);
            Assert.Equal(new[] { "info:fedora/fedora-system:def/model#hasModel info:fedora/av:CModel", MemberOf + collection.Id },
                Relations(fedora.GetDataStreamContent("av:1", "RELS-EXT")));
            Assert.Equal(new[] { "DC", "RELS-EXT" }, o.DataStreamList.Select(d => d.Id));
            Assert.Equal(_fedora.Url + "/objects/av:1/datastreams/DC/content", o.DataStreamList[0].Uri.AbsoluteUri);
        }

        [Fact]
        public void IngestAddsTheSelectedMappingsWithTheirControlGroupsAndTheCollection()
        {
            string root = TempFolder();
            FileSystemRepository source = new FileSystemRepository();
            source.Open(root);
            // The three files written straight into the folder show up as datastreams, because
            // DataStreamList is read only after they exist.
            DigitalObject original = source.Create("src:1", "Intervista originale");
            File.WriteAllBytes(Path.Combine(root, "src:1", "video"), new byte[] { 9, 8, 7 });
            File.WriteAllBytes(Path.Combine(root, "src:1", "poster"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(root, "src:1", "note"), new byte[] { 2 });
            // One mapping per source datastream, keyed by id, all managed at first. Two of them
            // are then changed to redirected and external, each with a new URL.
            Dictionary<string, IngestDialog.UriMapping> mappings = original.DataStreamList.ToDictionary(d => d.Id, d => new IngestDialog.UriMapping(d.Id, d.Uri, "M (Gestito)"));
            mappings["poster"].ControlGroup = "R (Rediretto)";
            mappings["poster"].NewUrl = "http://media.example.org/poster.jpg";
            mappings["note"].ControlGroup = "E (Esterno)";
            mappings["note"].NewUrl = "http://media.example.org/note.txt";

            FedoraRepository fedora = _fedora.Open();
            IDigitalObject collection = NewCollection(fedora, "coll:ingest", "Caricati");
            // DC is copied from the source, so it carries the source's title and not the new
            // label. Managed content is served back over HTTP with the same bytes, while the R and
            // E datastreams point at their new URLs.
            DigitalObject ingested = MainForm.Ingest(fedora, "av:20", "Caricata", mappings.Values, collection.Id);

            Dictionary<string, DataStream> dataStreams = ingested.DataStreamList.ToDictionary(d => d.Id);
            Assert.Equal(new[] { "DC", "RELS-EXT", "note", "poster", "video" }, dataStreams.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Contains("<dc:title>Intervista originale</dc:title>", fedora.GetDataStreamContent("av:20", "DC"));
            Assert.Equal("http://media.example.org/poster.jpg", dataStreams["poster"].Uri.AbsoluteUri);
            Assert.Equal("http://media.example.org/note.txt", dataStreams["note"].Uri.AbsoluteUri);
            using (WebClient client = new WebClient())
            {
                Assert.Equal(new byte[] { 9, 8, 7 }, client.DownloadData(dataStreams["video"].Uri));
            }
            // The only relation in the new RELS-EXT is membership of the collection passed to
            // Ingest.
            Assert.Equal(new[] { MemberOf + "coll:ingest" }, Relations(fedora.GetDataStreamContent("av:20", "RELS-EXT")));

            // A mapping marked unselected is skipped. Of the managed mappings passed here, only DC
            // reaches the folder library, and with a null collection no RELS-EXT is written.
            mappings["video"].Selected = false;
            MainForm.Ingest(source, "copia:1", "Copia", mappings.Values.Where(m => m.ControlGroup.StartsWith("M")), null);
            Assert.Equal(new[] { "DC" }, source.Get("copia:1").DataStreamList.Select(d => d.Id));
        }

        [Fact]
        public void IngestDialogMapsMpeg7AndLocalStreamsAsManagedAndHttpOnesAsRedirected()
        {
            string root = TempFolder();
            FileSystemRepository library = new FileSystemRepository();
            library.Open(root);
            library.Create("src:2", "Locale");
            File.WriteAllText(Path.Combine(root, "src:2", "MPEG-7"), "<Mpeg7/>");
            FedoraRepository fedora = _fedora.Open();
            fedora.Create("av:30", "Remota");
            fedora.addDatastream("av:30", "MPEG-7", "M", null, null, "MPEG-7", true, "A", null, "DISABLED", null, "text/xml", null, Encoding.UTF8.GetBytes("<Mpeg7/>"));
            // Two redirected streams at one URL: a row each.
            foreach (string id in new[] { "video", "audio" })
                fedora.addDatastream("av:30", id, "R", "http://media.example.org/intervista.mp4", null, id, true, "A", null, "DISABLED", null, null, null, null);

            // Each source goes through the dialog's private InitializeDataStreamMapping, which
            // builds the rows from the assigned DigitalObject.
            foreach (DigitalObject o in new[] { library.Get("src:2"), fedora.Get("av:30") })
            {
                IngestDialog dlg = new IngestDialog();
                dlg.DigitalObject = o;
                dlg.GetType().GetMethod("InitializeDataStreamMapping", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dlg, null);
                Dictionary<string, string> groups = dlg.DataStreamMapping.Values.ToDictionary(m => m.Id, m => m.ControlGroup);
                // MPEG-7 is managed from either source. DC is managed when the object's Uri is a
                // file and redirected when it is HTTP.
                Assert.Equal("M (Gestito)", groups["MPEG-7"]);
                Assert.Equal(o.Uri.IsFile ? "M (Gestito)" : "R (Rediretto)", groups["DC"]);
                // There is one row per datastream, so the two redirected streams that share a URL
                // are not merged. ToDictionary on the ids would also throw on a duplicate.
                Assert.Equal(o.DataStreamList.Count, groups.Count);
            }
        }

        [Fact]
        public void IngestOfAFedoraObjectGivesTheNewObjectItsOwnRelsExtWithTheCollection()
        {
            FedoraRepository fedora = _fedora.Open();
            IDigitalObject collection = NewCollection(fedora, "coll:copie", "Copie");
            // demo:src is created as a member of coll:ingest, so its RELS-EXT carries one
            // membership for the copy to inherit.
            MainForm.NewDigitalObject(NewProject(), fedora, "demo:src", "Sorgente", null, "coll:ingest");
            IngestDialog dlg = new IngestDialog();
            dlg.DigitalObject = fedora.Get("demo:src");
            dlg.GetType().GetMethod("InitializeDataStreamMapping", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dlg, null);

            // The copy's RELS-EXT is rewritten to describe demo:copy. It keeps the source's
            // membership first and adds the new collection after it.
            MainForm.Ingest(fedora, "demo:copy", "Copia", dlg.DataStreamMapping.Values, collection.Id);

            string relsExt = fedora.GetDataStreamContent("demo:copy", "RELS-EXT");
            Assert.Contains("rdf:about=\"info:fedora/demo:copy\"", relsExt);
            Assert.Equal(new[] { MemberOf + "coll:ingest", MemberOf + "coll:copie" }, Relations(relsExt));
        }

        [Fact]
        public void IngestDialogShowsATakenCollectionIdAndOverwritesAnExistingObjectOnlyWhenTheUserSaysYes()
        {
            FedoraRepository fedora = _fedora.Open();
            DigitalObject source = fedora.Create("av:40", "Esistente");
            // Nuova collezione with the id of an existing object: the error is shown.
            IngestDialog ingest = new IngestDialog();
            // The dialog gets the server's credentials before its library manager, taken from a
            // private field, opens the repository.
            ingest.CredentialCache.Add(_fedora.Url, "Basic", new NetworkCredential(FedoraFixture.User, FedoraFixture.Password));
            ((DigitalLibraryManager)Field(ingest, "_digitalLibraryManager")).OpenFedoraRepository(_fedora.Url);
            // A WinForms Timer ticks on the UI thread, so it keeps firing inside the modal loop of
            // the new-collection dialog. Each tick fills every open one with the PID of an
            // existing object and closes it with OK.
            using (Timer timer = new Timer())
            {
                timer.Interval = 200;
                timer.Tick += delegate
                {
                    foreach (NewCollectionDialog f in Application.OpenForms.OfType<NewCollectionDialog>().ToList())
                    {
                        f.Id = "av:40";
                        f.Label = "Collezione";
                        f.DialogResult = DialogResult.OK;
                    }
                };
                timer.Start();
                // One message box is expected, the error for the taken PID, and it is answered OK.
                Assert.Equal(1, AnswerMessageBoxes(DialogResult.OK, () => Call(ingest, "btnNewCollection_Click")));
            }
            // No comes before Yes because Yes removes av:40. The No case needs av:40 to exist for
            // the question to be asked.
            foreach (DialogResult answer in new[] { DialogResult.No, DialogResult.Yes })
            {
                IngestDialog dlg = new IngestDialog();
                dlg.DigitalObject = source;
                dlg.CredentialCache = new CredentialCache();
                dlg.CredentialCache.Add(_fedora.Url, "Basic", new NetworkCredential(FedoraFixture.User, FedoraFixture.Password));
                ((DigitalLibraryManager)Field(dlg, "_digitalLibraryManager")).OpenFedoraRepository(_fedora.Url);
                ((TextBox)Field(dlg, "tbPID")).Text = "av:40";
                // A PID already in the library brings one question. No keeps the object and leaves
                // DigitalObjectId null; Yes removes the object and sets DigitalObjectId to the
                // PID.
                Assert.Equal(1, AnswerMessageBoxes(answer, () => Call(dlg, "btnOk_Click")));
                Assert.Equal(answer == DialogResult.No, fedora.Get("av:40") != null);
                Assert.Equal(answer == DialogResult.Yes ? "av:40" : null, dlg.DigitalObjectId);
            }
        }

        [Theory]
        [InlineData("demo:12345678901234567890123456789012345678901234567890123456789", true)]
        [InlineData("demo:123456789012345678901234567890123456789012345678901234567890", false)]
        [InlineData("demo:1\n", false)]
        public void IsValidPIDFollowsFedorasSyntax(string pid, bool valid)
        {
            // "demo:" plus 59 digits is 64 characters and passes. One digit more, 65 characters,
            // fails, and a trailing newline fails too.
            Assert.Equal(valid, FedoraRepository.IsValidPID(pid));
        }

        [Fact]
        public void NewDigitalObjectDialogEnablesOkOnlyForAUrlOfItsTypeALabelAndForFedoraACollection()
        {
            NewDigitalObjectDialog dlg = new NewDigitalObjectDialog();
            // The Load handler runs first, as when the form opens.
            Call(dlg, "NewDigitalObjectDialog_Load");
            ComboBox cbType = (ComboBox)Field(dlg, "cbType");
            ComboBox cbURL = (ComboBox)Field(dlg, "cbURL");
            Button btnOk = (Button)Field(dlg, "btnOk");
            Button btnNewCollection = (Button)Field(dlg, "btnNewCollection");
            // The URL is set before the type because changing the URL picks a type by itself, as
            // checked further down; setting the type afterwards overrides that guess. The result
            // is whether OK ends up enabled.
            Func<string, string, string, string, bool> ok = (type, url, pid, label) =>
            {
                cbURL.Text = url;
                cbType.SelectedItem = type;
                dlg.PID = pid;
                dlg.Label = label;
                return btnOk.Enabled;
            };
            string fs = FileSystemRepository.Label;
            string fedora = FedoraRepository.Label;

            // For the file system, a file URL and a non-blank label are enough, and the PID is not
            // checked. A blank label, an HTTP URL or a relative path turns OK off.
            Assert.True(ok(fs, "file:///tmp/archivio", "", "Intervista"));
            Assert.True(ok(fs, "file:///tmp/archivio", "non un PID", "Intervista"));
            Assert.False(ok(fs, "file:///tmp/archivio", "", "   "));
            Assert.False(ok(fs, "http://127.0.0.1:8380/fedora", "", "Intervista"));
            Assert.False(ok(fs, "archivio", "", "Intervista"));
            // For Fedora, with no repository open and no collection chosen, OK stays off even with
            // a valid PID and an HTTP URL.
            Assert.False(ok(fedora, "file:///tmp/archivio", "demo:1", "Intervista"));
            Assert.False(ok(fedora, "http://127.0.0.1:8380/fedora", "demo:1", "Intervista"));
            // btnNewCollection is on after a Fedora choice and off after a file-system one.
            Assert.True(btnNewCollection.Enabled);
            ok(fs, "file:///tmp/archivio", "", "Intervista");
            Assert.False(btnNewCollection.Enabled);

            FedoraRepository repository = _fedora.Open();
            NewContentModel(repository, "ui:CModel");
            NewCollection(repository, "ui:collezione", "Collezione");
            cbURL.Text = _fedora.Url.AbsoluteUri;
            // After Repository is assigned, the tree has a first row to click and the
            // content-model list has an entry at index 0, as used below.
            dlg.Repository = repository;
            TreeViewAdv tvCollections = (TreeViewAdv)Field(dlg, "tvCollections");
            // A click on the first row, under the column headers.
            int y = (int)typeof(TreeViewAdv).GetProperty("HeaderHeight", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tvCollections) + 2;
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(tvCollections, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 200, y, 0) });
            // With a collection chosen but no content model, OK stays off until a model is picked.
            Assert.False(ok(fedora, _fedora.Url.AbsoluteUri, "demo:1", "Intervista"));
            ((ComboBox)Field(dlg, "cbContentModel")).SelectedIndex = 0;
            Assert.True(ok(fedora, _fedora.Url.AbsoluteUri, "demo:1", "Intervista"));
            // With both a collection and a model chosen, an empty PID is accepted and a PID with a
            // space is not. Clearing the tree selection turns OK off again.
            Assert.True(ok(fedora, _fedora.Url.AbsoluteUri, "", "Intervista"));
            Assert.False(ok(fedora, _fedora.Url.AbsoluteUri, "demo 1", "Intervista"));
            tvCollections.SelectedNode = null;
            Assert.False(ok(fedora, _fedora.Url.AbsoluteUri, "demo:1", "Intervista"));

            // The URL's scheme alone picks the type: https gives Fedora and file gives the file
            // system.
            cbURL.Text = "https://fedora.example.org/fedora";
            Assert.Equal(fedora, cbType.Text);
            cbURL.Text = "file:///srv/archivio";
            Assert.Equal(fs, cbType.Text);

            // A browsed folder, picked again from the URL list, is a file system URL that opens.
            cbURL.Text = new Uri(TempFolder()).AbsoluteUri;
            string browsed = cbURL.Text;
            // Browsing, answered OK in a "DialogForm" box, leaves the folder URL typed above as
            // the last item of the URL list. Picking that item afterwards brings back both the URL
            // and the file-system type.
            Assert.Equal(1, AnswerMessageBoxes(DialogResult.OK, () => Call(dlg, "btnBrowse_Click"), "DialogForm"));
            cbURL.Text = _fedora.Url.AbsoluteUri;
            cbURL.SelectedIndex = cbURL.Items.Count - 1;
            Assert.Equal(new[] { browsed, fs }, new[] { cbURL.Text, cbType.Text });
            // Opening the picked folder shows no message box and keeps a FileSystemRepository.
            Assert.Equal(0, AnswerMessageBoxes(DialogResult.OK, () => Call(dlg, "btnOpen_Click")));
            Assert.IsType<FileSystemRepository>(dlg.Repository);

            // Apri twice on the Fedora archive: its content models, each listed once.
            dlg.CredentialCache = new CredentialCache();
            dlg.CredentialCache.Add(_fedora.Url, "Basic", new NetworkCredential(FedoraFixture.User, FedoraFixture.Password));
            cbURL.Text = _fedora.Url.AbsoluteUri;
            // Opening twice must not list any content model twice: the list has exactly as many
            // entries as the repository has models.
            Call(dlg, "btnOpen_Click");
            Call(dlg, "btnOpen_Click");
            Assert.Equal(repository.GetModelList().Count, ((ComboBox)Field(dlg, "cbContentModel")).Items.Count);

            // A file URL that names a file, not a folder: the error is shown and no archive is kept.
            string file = Path.Combine(TempFolder(), "archivio");
            File.WriteAllText(file, "");
            cbURL.Text = new Uri(file).AbsoluteUri;
            // One error box is shown and Repository is left null.
            Assert.Equal(1, AnswerMessageBoxes(DialogResult.OK, () => Call(dlg, "btnOpen_Click")));
            Assert.Null(dlg.Repository);
        }
    }
}

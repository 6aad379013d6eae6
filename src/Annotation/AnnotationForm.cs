using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Windows.Forms;
using AVIndexer.DL;

namespace AVIndexer.Annotation
{
    /// <summary>
    /// Annotates the media of a digital object: plays them, cuts them into segments, annotates the
    /// segments with keywords from the project's thesauri and free text, edits the creation, and
    /// saves it all as the object's MPEG-7 datastream.
    /// </summary>
    public class AnnotationForm : Form
    {
        private DigitalObject _digitalObject;
        private Project _project;
        private ThesaurusManager _thesaurusManager;
        private DigitalLibraryManager _digitalLibraryManager = new DigitalLibraryManager();
        private IAVContent _content;
        private IAVMedia _media;
        private IMediaPlayer _player;
        private int _lastTime;

        private ListBox lbMedia;
        private ListView lvSegments;
        private ListView lvAnnotations;
        private Panel pnlPlayer;
        private TrackBar tbPosition;
        private TrackBar tbVolume;
        private Label lblTime;
        private PropertyGrid pgCreation;
        private Timer timer;

        /// <summary>
        /// Raised as the player's position moves; times in milliseconds.
        /// </summary>
        public event EventHandler<TimeChangedEventArgs> TimeChanged;

        internal AnnotationForm(DigitalObject digitalObject, Project project, ThesaurusManager thesaurusManager, CredentialCache credentialCache)
        {
            _digitalObject = digitalObject;
            _project = project;
            _thesaurusManager = thesaurusManager;
            _digitalLibraryManager.CredentialCache = credentialCache;
            InitializeComponent();
            Text = String.Format("Annotazione - {0}", digitalObject.Text);
            TimeChanged += new EventHandler<TimeChangedEventArgs>(AnnotationForm_TimeChanged);
        }

        /// <summary>
        /// Opens the object's library and loads its content; false when the library was not
        /// opened (the manager has told the user why, or the user cancelled).
        /// </summary>
        internal bool Open()
        {
            IDigitalLibrary library = OpenLibrary(_digitalLibraryManager, _digitalObject);
            if (library == null)
                return false;
            _content = new FedoraAVContent(library, _digitalObject, AppSettings.MediaInfoPath);
            _content.Load();
            pgCreation.SelectedObject = _content.Creation;
            foreach (IAVMedia media in _content.GetMediaList())
                lbMedia.Items.Add(media);
            return true;
        }

        /// <summary>
        /// Opens the library that holds the object: the parent folder of a file-system object's
        /// folder, or the Fedora base URL before "/objects/".
        /// </summary>
        internal static IDigitalLibrary OpenLibrary(DigitalLibraryManager manager, DigitalObject digitalObject)
        {
            Uri uri = digitalObject.Uri;
            if (uri.IsFile)
            {
                string folder = Path.GetDirectoryName(uri.LocalPath.TrimEnd('/', '\\'));
                manager.OpenFileSystemRepository(new Uri(folder));
            }
            else
            {
                string url = uri.AbsoluteUri;
                manager.OpenFedoraRepository(new Uri(url.Substring(0, url.LastIndexOf("/objects/"))));
            }
            return manager.DigitalLibrary;
        }

        /// <summary>
        /// Count consecutive segments of the given duration from start, put in the media.
        /// </summary>
        internal static List<IAVSegment> CreateSegments(IAVMedia media, uint count, TimeSpan start, TimeSpan duration)
        {
            List<IAVSegment> segments = new List<IAVSegment>();
            for (uint i = 0; i < count; i++)
            {
                IAVSegment segment = media.CreateSegment(start, start + duration);
                media.PutSegment(segment);
                segments.Add(segment);
                start += duration;
            }
            return segments;
        }

        /// <summary>
        /// The player's position in milliseconds; 0 with no media.
        /// </summary>
        public int GetMediaCurrentTime()
        {
            return _player != null ? _player.GetTime() : 0;
        }

        protected virtual void OnTimeChanged(TimeChangedEventArgs e)
        {
            if (TimeChanged != null)
                TimeChanged(this, e);
        }

        #region Layout
        private void InitializeComponent()
        {
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.Add("Salva", null, btnSave_Click);
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add("Play", null, delegate { if (_player != null) _player.Play(); });
            toolStrip.Items.Add("Pausa", null, delegate { if (_player != null) _player.Pause(); });
            toolStrip.Items.Add("Stop", null, delegate { if (_player != null) _player.Stop(); });
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add("Salva fotogramma...", null, btnSaveFrame_Click);

            // Left: media, segments, annotations.
            lbMedia = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            lbMedia.SelectedIndexChanged += new EventHandler(lbMedia_SelectedIndexChanged);
            lvSegments = NewListView("Inizio", "Fine");
            lvSegments.SelectedIndexChanged += delegate { FillAnnotations(); };
            lvSegments.DoubleClick += new EventHandler(lvSegments_DoubleClick);
            lvAnnotations = NewListView("Tipo", "Testo");
            Panel pnlLeft = new Panel { Dock = DockStyle.Left, Width = 240 };
            pnlLeft.Controls.Add(NewGroup("Annotazioni del segmento", DockStyle.Fill, 0, lvAnnotations,
                NewButton("Parola chiave...", btnAddKeyword_Click), NewButton("Testo libero...", btnAddFreeText_Click),
                NewButton("Elimina", btnDeleteAnnotation_Click), NewButton("Trova...", btnFind_Click)));
            pnlLeft.Controls.Add(NewGroup("Segmenti", DockStyle.Top, 230, lvSegments,
                NewButton("Crea segmenti...", btnCreateSegments_Click), NewButton("Elimina", btnDeleteSegment_Click)));
            pnlLeft.Controls.Add(NewGroup("Media", DockStyle.Top, 100, lbMedia));

            // Right: the creation.
            pgCreation = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
            Panel pnlRight = new Panel { Dock = DockStyle.Right, Width = 260 };
            pnlRight.Controls.Add(NewGroup("Creazione", DockStyle.Fill, 0, pgCreation,
                NewButton("Aggiungi titolo", btnAddTitle_Click), NewButton("Aggiungi creatore", btnAddCreator_Click)));

            // Centre: the player with its position and volume.
            pnlPlayer = new Panel { Dock = DockStyle.Fill, BackColor = Color.Black };
            tbPosition = new TrackBar { Dock = DockStyle.Fill, TickStyle = TickStyle.None, Maximum = 1 };
            tbPosition.Scroll += new EventHandler(tbPosition_Scroll);
            lblTime = new Label { Dock = DockStyle.Left, Width = 70, Text = FormatTime(0), TextAlign = ContentAlignment.MiddleCenter };
            tbVolume = new TrackBar { Dock = DockStyle.Right, Width = 110, TickStyle = TickStyle.None, Maximum = 100, Value = 100 };
            tbVolume.Scroll += delegate { if (_player != null) _player.SetVolume(tbVolume.Value); };
            Label lblVolume = new Label { Dock = DockStyle.Right, Width = 50, Text = "Volume", TextAlign = ContentAlignment.MiddleRight };
            Panel pnlControls = new Panel { Dock = DockStyle.Bottom, Height = 45 };
            pnlControls.Controls.AddRange(new Control[] { tbPosition, lblTime, lblVolume, tbVolume });
            Panel pnlCentre = new Panel { Dock = DockStyle.Fill };
            pnlCentre.Controls.Add(pnlPlayer);
            pnlCentre.Controls.Add(pnlControls);

            timer = new Timer { Interval = 250 };
            timer.Tick += new EventHandler(timer_Tick);

            ClientSize = new Size(1000, 600);
            WindowState = FormWindowState.Maximized;
            Controls.Add(pnlCentre);
            Controls.Add(new Splitter { Dock = DockStyle.Right });
            Controls.Add(pnlRight);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(pnlLeft);
            Controls.Add(toolStrip);
            FormClosed += new FormClosedEventHandler(AnnotationForm_FormClosed);
            Shown += delegate { if (lbMedia.Items.Count > 0) lbMedia.SelectedIndex = 0; };
        }

        private static ListView NewListView(params string[] columns)
        {
            ListView listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
            foreach (string column in columns)
                listView.Columns.Add(column, 130);
            return listView;
        }

        private static Button NewButton(string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// A group box with its list filling it and its buttons in a row below.
        /// </summary>
        private static GroupBox NewGroup(string text, DockStyle dock, int height, Control list, params Button[] buttons)
        {
            GroupBox group = new GroupBox { Text = text, Dock = dock, Height = height };
            FlowLayoutPanel pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            pnlButtons.Controls.AddRange(buttons);
            group.Controls.Add(list);
            group.Controls.Add(pnlButtons);
            return group;
        }
        #endregion

        #region Media and player
        private void lbMedia_SelectedIndexChanged(object sender, EventArgs e)
        {
            IAVMedia media = lbMedia.SelectedItem as IAVMedia;
            if (media == null || media == _media)
                return;
            ReleasePlayer();
            _media = media;
            FillSegments();
            IDataStream dataStream = (IDataStream)media;
            tbPosition.Maximum = Math.Max(1, (int)(media.EndTime - media.StartTime).TotalSeconds);
            try
            {
                if (dataStream.Url.StartsWith("http://www.youtube.com"))
                {
                    AxShockwaveFlashObjects.AxShockwaveFlash flash = new AxShockwaveFlashObjects.AxShockwaveFlash();
                    flash.Dock = DockStyle.Fill;
                    pnlPlayer.Controls.Add(flash);
                    _player = new YouTubeMediaPlayer();
                    _player.Init(flash);
                }
                else
                {
                    if (AppSettings.Player == "vlc")
                        _player = new VLCPlayerWrapper();
                    else
                        _player = new MPlayerMediaPlayer(AppSettings.MPlayerPath);
                    _player.Init(pnlPlayer);
                }
                _player.Load(new Uri(dataStream.Url), dataStream.MimeType);
                _lastTime = 0;
                timer.Start();
            }
            catch (Exception ex)
            {
                ShowError("Impossibile riprodurre il media", ex);
            }
        }

        private void ReleasePlayer()
        {
            timer.Stop();
            if (_player != null)
            {
                _player.Release();
                _player = null;
            }
            while (pnlPlayer.Controls.Count > 0)
                pnlPlayer.Controls[0].Dispose();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            int time = _player.GetTime();
            if (time != _lastTime)
            {
                TimeChangedEventArgs args = new TimeChangedEventArgs(_lastTime, time);
                _lastTime = time;
                OnTimeChanged(args);
            }
        }

        private void AnnotationForm_TimeChanged(object sender, TimeChangedEventArgs e)
        {
            lblTime.Text = FormatTime(e.NewTime);
            tbPosition.Value = Math.Max(tbPosition.Minimum, Math.Min(tbPosition.Maximum, e.NewTime / 1000));
        }

        private void tbPosition_Scroll(object sender, EventArgs e)
        {
            if (_player != null)
                _player.SetTime(tbPosition.Value * 1000);
        }

        private void btnSaveFrame_Click(object sender, EventArgs e)
        {
            if (_player == null)
                return;
            Image frame = _player.GetFrame();
            if (frame == null)
            {
                MessageBox.Show("Nessun fotogramma disponibile", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Immagini PNG (*.png)|*.png";
            if (dlg.ShowDialog(this) == DialogResult.OK)
                frame.Save(dlg.FileName, ImageFormat.Png);
            frame.Dispose();
        }

        private void AnnotationForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            ReleasePlayer();
        }

        private static string FormatTime(double ms)
        {
            TimeSpan ts = TimeSpan.FromMilliseconds(ms);
            return String.Format("{0}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
        }
        #endregion

        #region Segments
        private IAVSegment SelectedSegment
        {
            get { return lvSegments.SelectedItems.Count > 0 ? (IAVSegment)lvSegments.SelectedItems[0].Tag : null; }
        }

        private void FillSegments()
        {
            lvSegments.Items.Clear();
            foreach (IAVSegment segment in _media.GetSegmentList())
            {
                ListViewItem item = new ListViewItem(new string[] { FormatTime(segment.StartTime.TotalMilliseconds), FormatTime(segment.EndTime.TotalMilliseconds) });
                item.Tag = segment;
                lvSegments.Items.Add(item);
            }
            FillAnnotations();
        }

        private void SelectSegment(IAVSegment segment)
        {
            foreach (ListViewItem item in lvSegments.Items)
            {
                if (item.Tag == segment)
                {
                    item.Selected = true;
                    item.EnsureVisible();
                    lvSegments.Focus();
                }
            }
        }

        private void btnCreateSegments_Click(object sender, EventArgs e)
        {
            if (_media == null)
                return;
            CreateSegmentDialog dlg = new CreateSegmentDialog();
            if (dlg.ShowDialog(MdiParent) != DialogResult.OK)
                return;
            List<IAVSegment> segments = CreateSegments(_media, dlg.Count, dlg.StartTime, dlg.Duration);
            FillSegments();
            SelectSegment(segments[0]);
        }

        private void btnDeleteSegment_Click(object sender, EventArgs e)
        {
            if (SelectedSegment == null)
                return;
            _media.DeleteSegment(SelectedSegment.Id);
            FillSegments();
        }

        private void lvSegments_DoubleClick(object sender, EventArgs e)
        {
            if (_player != null && SelectedSegment != null)
                _player.SetTime((int)SelectedSegment.StartTime.TotalMilliseconds);
        }
        #endregion

        #region Annotations
        private void FillAnnotations()
        {
            lvAnnotations.Items.Clear();
            if (SelectedSegment == null)
                return;
            foreach (AVTextAnnotation textAnnotation in SelectedSegment.GetTextAnnotationList())
            {
                foreach (AVAnnotation annotation in textAnnotation.GetAnnotationList())
                {
                    ListViewItem item;
                    if (annotation is AVKeywordAnnotation)
                    {
                        List<string> keywords = ((AVKeywordAnnotation)annotation).GetKeywordList().ConvertAll(k => k.Keyword);
                        item = new ListViewItem(new string[] { "Parola chiave", String.Join(", ", keywords) });
                    }
                    else
                    {
                        item = new ListViewItem(new string[] { "Testo libero", ((AVFreeTextAnnotation)annotation).Text });
                    }
                    item.Tag = textAnnotation;
                    lvAnnotations.Items.Add(item);
                }
            }
        }

        private void btnAddKeyword_Click(object sender, EventArgs e)
        {
            if (!CheckSegment())
                return;
            AVKeyword keyword = PickKeyword();
            if (keyword == null)
                return;
            AVTextAnnotation textAnnotation = SelectedSegment.CreateTextAnnotation(null);
            AVKeywordAnnotation keywordAnnotation = textAnnotation.CreateKeywordAnnotation(keyword.Language);
            keywordAnnotation.PutKeyword(keyword);
            textAnnotation.PutAnnotation(keywordAnnotation);
            SelectedSegment.PutTextAnnotation(textAnnotation);
            FillAnnotations();
        }

        private void btnAddFreeText_Click(object sender, EventArgs e)
        {
            if (!CheckSegment())
                return;
            string text = AskText("Testo libero", "Testo dell'annotazione", true);
            if (String.IsNullOrEmpty(text))
                return;
            AVTextAnnotation textAnnotation = SelectedSegment.CreateTextAnnotation(null);
            textAnnotation.PutAnnotation(textAnnotation.CreateFreeTextAnnotation(text, "it"));
            SelectedSegment.PutTextAnnotation(textAnnotation);
            FillAnnotations();
        }

        private void btnDeleteAnnotation_Click(object sender, EventArgs e)
        {
            if (SelectedSegment == null || lvAnnotations.SelectedItems.Count == 0)
                return;
            SelectedSegment.DeleteAnnotation(((AVTextAnnotation)lvAnnotations.SelectedItems[0].Tag).Id);
            FillAnnotations();
        }

        /// <summary>
        /// Selects the next segment, after the selected one, that has the keyword.
        /// </summary>
        private void btnFind_Click(object sender, EventArgs e)
        {
            if (_media == null)
                return;
            string keyword = AskText("Trova", "Parola chiave da cercare", false);
            if (String.IsNullOrEmpty(keyword))
                return;
            List<IAVSegment> segments = _media.GetSegmentList();
            int from = segments.IndexOf(SelectedSegment);
            for (int i = 1; i <= segments.Count; i++)
            {
                IAVSegment segment = segments[(from + i) % segments.Count];
                if (segment.FindKeywordAnnotation(keyword) != null)
                {
                    SelectSegment(segment);
                    return;
                }
            }
            MessageBox.Show(String.Format("Nessun segmento ha la parola chiave '{0}'", keyword), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private bool CheckSegment()
        {
            if (SelectedSegment == null)
                MessageBox.Show("Seleziona un segmento", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return SelectedSegment != null;
        }

        /// <summary>
        /// A keyword chosen from those of the project's thesauri, or null.
        /// </summary>
        private AVKeyword PickKeyword()
        {
            List<AVKeyword> keywords = new List<AVKeyword>();
            try
            {
                foreach (DigitalResource thesaurus in _project.ThesaurusList)
                    keywords.AddRange(_thesaurusManager.Get(thesaurus.Uri).GetKeywordList());
            }
            catch (Exception ex)
            {
                ShowError("Impossibile leggere i thesauri del progetto", ex);
                return null;
            }
            if (keywords.Count == 0)
            {
                MessageBox.Show("Il progetto non ha thesauri con parole chiave", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            keywords.Sort((a, b) => String.Compare(a.Keyword, b.Keyword, StringComparison.CurrentCultureIgnoreCase));

            Form dlg = NewDialog("Scegli una parola chiave", 360, 400);
            TextBox tbFilter = new TextBox { Location = new Point(10, 10), Width = 340 };
            ListBox lbKeywords = new ListBox { Location = new Point(10, 40), Size = new Size(340, 310), DisplayMember = "Text" };
            EventHandler fill = delegate
            {
                lbKeywords.Items.Clear();
                foreach (AVKeyword keyword in keywords)
                {
                    if (keyword.Keyword.IndexOf(tbFilter.Text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                        lbKeywords.Items.Add(new KeywordItem(keyword));
                }
            };
            tbFilter.TextChanged += fill;
            lbKeywords.DoubleClick += delegate { if (lbKeywords.SelectedItem != null) dlg.DialogResult = DialogResult.OK; };
            fill(null, null);
            dlg.Controls.Add(tbFilter);
            dlg.Controls.Add(lbKeywords);
            dlg.ActiveControl = tbFilter;
            if (dlg.ShowDialog(this) != DialogResult.OK || lbKeywords.SelectedItem == null)
                return null;
            return ((KeywordItem)lbKeywords.SelectedItem).Keyword;
        }

        private class KeywordItem
        {
            public AVKeyword Keyword;

            public KeywordItem(AVKeyword keyword)
            {
                Keyword = keyword;
            }

            public string Text
            {
                get { return String.Format("{0} ({1})", Keyword.Keyword, Keyword.Language); }
            }
        }

        private string AskText(string title, string prompt, bool multiline)
        {
            Form dlg = NewDialog(title, 360, multiline ? 170 : 110);
            dlg.Controls.Add(new Label { Text = prompt, Location = new Point(10, 10), AutoSize = true });
            TextBox tbText = new TextBox { Location = new Point(10, 30), Width = 340, Multiline = multiline, Height = multiline ? 90 : 20 };
            dlg.Controls.Add(tbText);
            dlg.ActiveControl = tbText;
            if (multiline)
                dlg.AcceptButton = null;
            return dlg.ShowDialog(this) == DialogResult.OK ? tbText.Text.Trim() : null;
        }

        /// <summary>
        /// A fixed dialog of the given client size with OK and Annulla at its bottom right.
        /// </summary>
        private static Form NewDialog(string title, int width, int height)
        {
            Form dlg = new Form();
            dlg.Text = title;
            dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.MinimizeBox = dlg.MaximizeBox = dlg.ShowInTaskbar = false;
            dlg.ClientSize = new Size(width, height);
            Button btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(width - 166, height - 32) };
            Button btnCancel = new Button { Text = "Annulla", DialogResult = DialogResult.Cancel, Location = new Point(width - 85, height - 32) };
            dlg.Controls.AddRange(new Control[] { btnOk, btnCancel });
            dlg.AcceptButton = btnOk;
            dlg.CancelButton = btnCancel;
            return dlg;
        }
        #endregion

        #region Creation and save
        private void btnAddTitle_Click(object sender, EventArgs e)
        {
            _content.Creation.Title.Add(new LangText());
            pgCreation.Refresh();
        }

        private void btnAddCreator_Click(object sender, EventArgs e)
        {
            _content.Creation.Creator.Add(new Creator());
            pgCreation.Refresh();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                _content.Save();
            }
            catch (Exception ex)
            {
                ShowError("Impossibile salvare la descrizione MPEG-7", ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void ShowError(string message, Exception ex)
        {
            MessageBox.Show(String.Format("{0}:\n{1}", message, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion
    }
}

/*
 * Loads a digital object's content from its library, plays one media at a time in an embedded
 * player, and edits that media's segments, each segment's annotations and the content's creation
 * data until Save writes the content back. Open must be called after construction and before the
 * form is shown: it fills the media list, and the Shown handler then selects the first media,
 * which builds a player and starts the position timer. The timer polls the player and raises
 * TimeChanged only when the time moves, and the form's own handler updates the clock and position
 * bar. The segment and annotation lists are rebuilt from the model after every edit, and each
 * row's Tag holds the model object that selection, seeking and deletion act on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Windows.Forms;
using AVIndexer.DL;
using AVIndexer.Dialogs;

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
        /// <summary>
        /// Each form owns its own manager, so the library it opens is not shared with other forms.
        /// </summary>
        private DigitalLibraryManager _digitalLibraryManager = new DigitalLibraryManager();
        /// <summary>
        /// Null until Open succeeds; the creation and save handlers use it without a check.
        /// </summary>
        private IAVContent _content;
        /// <summary>
        /// The media whose segments are listed and whose stream the player holds; null before the
        /// first selection.
        /// </summary>
        private IAVMedia _media;
        /// <summary>
        /// Null when no media is loaded or when the last start or load failed, which is why every
        /// player handler checks it first.
        /// </summary>
        private IMediaPlayer _player;
        /// <summary>
        /// Last time in milliseconds passed to TimeChanged; reset to 0 on each new load so the
        /// first tick reports a change from zero.
        /// </summary>
        private int _lastTime;

        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnPlay;
        private System.Windows.Forms.ToolStripButton btnPause;
        private System.Windows.Forms.ToolStripButton btnStop;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnSaveFrame;
        private System.Windows.Forms.Panel pnlLeft;
        private System.Windows.Forms.GroupBox grpAnnotations;
        private System.Windows.Forms.ListView lvAnnotations;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.FlowLayoutPanel pnlAnnotationButtons;
        private System.Windows.Forms.Button btnAddKeyword;
        private System.Windows.Forms.Button btnAddFreeText;
        private System.Windows.Forms.Button btnDeleteAnnotation;
        private System.Windows.Forms.Button btnFind;
        private System.Windows.Forms.GroupBox grpSegments;
        private System.Windows.Forms.ListView lvSegments;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.FlowLayoutPanel pnlSegmentButtons;
        private System.Windows.Forms.Button btnCreateSegments;
        private System.Windows.Forms.Button btnDeleteSegment;
        private System.Windows.Forms.GroupBox grpMedia;
        private System.Windows.Forms.ListBox lbMedia;
        private System.Windows.Forms.Panel pnlRight;
        private System.Windows.Forms.GroupBox grpCreation;
        private System.Windows.Forms.PropertyGrid pgCreation;
        private System.Windows.Forms.FlowLayoutPanel pnlCreationButtons;
        private System.Windows.Forms.Button btnAddTitle;
        private System.Windows.Forms.Button btnAddCreator;
        private System.Windows.Forms.Panel pnlCentre;
        private System.Windows.Forms.Panel pnlPlayer;
        private System.Windows.Forms.Panel pnlControls;
        private System.Windows.Forms.TrackBar tbPosition;
        private System.Windows.Forms.Label lblTime;
        private System.Windows.Forms.Label lblVolume;
        private System.Windows.Forms.TrackBar tbVolume;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Splitter splitter2;

        /// <summary>
        /// Raised as the player's position moves; times in milliseconds.
        /// </summary>
        public event EventHandler<TimeChangedEventArgs> TimeChanged;

        internal AnnotationForm(DigitalObject digitalObject, Project project, ThesaurusManager thesaurusManager, CredentialCache credentialCache)
        {
            _digitalObject = digitalObject;
            _project = project;
            _thesaurusManager = thesaurusManager;
            // The credentials are handed to the manager before any repository is opened, so Open
            // can authenticate with them.
            _digitalLibraryManager.CredentialCache = credentialCache;
            InitializeComponent();
            Text = String.Format("Annotazione - {0}", digitalObject.Text);
            // The form listens to its own event, so clock and position updates go through the same
            // path as any outside subscriber.
            TimeChanged += new EventHandler<TimeChangedEventArgs>(AnnotationForm_TimeChanged);
        }

        /// <summary>
        /// Opens the object's library and loads its content; false when the library was not
        /// opened (the manager has told the user why, or the user cancelled).
        /// </summary>
        internal bool Open()
        {
            // A null library ends Open with false before any content object is built, and the
            // media list stays empty.
            IDigitalLibrary library = OpenLibrary(_digitalLibraryManager, _digitalObject);
            if (library == null)
                return false;
            // Load must run before Creation and the media list are read, since both come from the
            // loaded content.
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
                // Trailing separators are trimmed first, so GetDirectoryName returns the parent of
                // the object's folder instead of the object's folder itself.
                string folder = Path.GetDirectoryName(uri.LocalPath.TrimEnd('/', '\\'));
                manager.OpenFileSystemRepository(new Uri(folder));
            }
            else
            {
                string url = uri.AbsoluteUri;
                // The base URL is everything before the last "/objects/"; a URL without that
                // segment makes LastIndexOf return -1 and Substring throw.
                manager.OpenFedoraRepository(new Uri(url.Substring(0, url.LastIndexOf("/objects/"))));
            }
            return manager.DigitalLibrary;
        }

        /// <summary>
        /// Count consecutive segments of the given duration from start, put in the media.
        /// </summary>
        internal static List<IAVSegment> CreateSegments(IAVMedia media, uint count, TimeSpan start, TimeSpan duration)
        {
            // Example: count 3, start 10 s, duration 5 s gives segments 10-15, 15-20 and 20-25 s,
            // each put in the media as it is made; count 0 returns an empty list.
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
            // Lets callers outside the form read the position without knowing whether a player
            // exists.
            return _player != null ? _player.GetTime() : 0;
        }

        protected virtual void OnTimeChanged(TimeChangedEventArgs e)
        {
            if (TimeChanged != null)
                TimeChanged(this, e);
        }

        #region Layout
        /// <summary>
        /// Controls added later dock first, so the toolbar takes the top edge, then the left panel,
        /// the right panel with their splitters, and the centre panel fills what remains.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPlay = new System.Windows.Forms.ToolStripButton();
            this.btnPause = new System.Windows.Forms.ToolStripButton();
            this.btnStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSaveFrame = new System.Windows.Forms.ToolStripButton();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.grpAnnotations = new System.Windows.Forms.GroupBox();
            this.lvAnnotations = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.pnlAnnotationButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnAddKeyword = new System.Windows.Forms.Button();
            this.btnAddFreeText = new System.Windows.Forms.Button();
            this.btnDeleteAnnotation = new System.Windows.Forms.Button();
            this.btnFind = new System.Windows.Forms.Button();
            this.grpSegments = new System.Windows.Forms.GroupBox();
            this.lvSegments = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.pnlSegmentButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnCreateSegments = new System.Windows.Forms.Button();
            this.btnDeleteSegment = new System.Windows.Forms.Button();
            this.grpMedia = new System.Windows.Forms.GroupBox();
            this.lbMedia = new System.Windows.Forms.ListBox();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.grpCreation = new System.Windows.Forms.GroupBox();
            this.pgCreation = new System.Windows.Forms.PropertyGrid();
            this.pnlCreationButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnAddTitle = new System.Windows.Forms.Button();
            this.btnAddCreator = new System.Windows.Forms.Button();
            this.pnlCentre = new System.Windows.Forms.Panel();
            this.pnlPlayer = new System.Windows.Forms.Panel();
            this.pnlControls = new System.Windows.Forms.Panel();
            this.tbPosition = new System.Windows.Forms.TrackBar();
            this.lblTime = new System.Windows.Forms.Label();
            this.lblVolume = new System.Windows.Forms.Label();
            this.tbVolume = new System.Windows.Forms.TrackBar();
            this.timer = new System.Windows.Forms.Timer();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.toolStrip.SuspendLayout();
            this.pnlLeft.SuspendLayout();
            this.grpAnnotations.SuspendLayout();
            this.pnlAnnotationButtons.SuspendLayout();
            this.grpSegments.SuspendLayout();
            this.pnlSegmentButtons.SuspendLayout();
            this.grpMedia.SuspendLayout();
            this.pnlRight.SuspendLayout();
            this.grpCreation.SuspendLayout();
            this.pnlCreationButtons.SuspendLayout();
            this.pnlCentre.SuspendLayout();
            this.pnlControls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tbPosition)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbVolume)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSave,
            this.toolStripSeparator1,
            this.btnPlay,
            this.btnPause,
            this.btnStop,
            this.toolStripSeparator2,
            this.btnSaveFrame});
            // 
            // btnSave
            // 
            this.btnSave.Text = "Salva";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnPlay
            // 
            this.btnPlay.Text = "Riproduci";
            this.btnPlay.Click += new System.EventHandler(this.btnPlay_Click);
            // 
            // btnPause
            // 
            this.btnPause.Text = "Pausa";
            this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
            // 
            // btnStop
            // 
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnSaveFrame
            // 
            this.btnSaveFrame.Text = "Salva fotogramma...";
            this.btnSaveFrame.Click += new System.EventHandler(this.btnSaveFrame_Click);
            // 
            // pnlLeft
            // 
            this.pnlLeft.Controls.Add(this.grpAnnotations);
            this.pnlLeft.Controls.Add(this.grpSegments);
            this.pnlLeft.Controls.Add(this.grpMedia);
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Width = 240;
            // 
            // grpAnnotations
            // 
            this.grpAnnotations.Controls.Add(this.lvAnnotations);
            this.grpAnnotations.Controls.Add(this.pnlAnnotationButtons);
            this.grpAnnotations.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpAnnotations.Text = "Annotazioni del segmento";
            // 
            // lvAnnotations
            // 
            this.lvAnnotations.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lvAnnotations.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvAnnotations.FullRowSelect = true;
            this.lvAnnotations.HideSelection = false;
            this.lvAnnotations.MultiSelect = false;
            this.lvAnnotations.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Tipo";
            this.columnHeader1.Width = 130;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Testo";
            this.columnHeader2.Width = 130;
            // 
            // pnlAnnotationButtons
            // 
            this.pnlAnnotationButtons.AutoSize = true;
            this.pnlAnnotationButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlAnnotationButtons.Controls.Add(this.btnAddKeyword);
            this.pnlAnnotationButtons.Controls.Add(this.btnAddFreeText);
            this.pnlAnnotationButtons.Controls.Add(this.btnDeleteAnnotation);
            this.pnlAnnotationButtons.Controls.Add(this.btnFind);
            this.pnlAnnotationButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            // 
            // btnAddKeyword
            // 
            this.btnAddKeyword.AutoSize = true;
            this.btnAddKeyword.Text = "Parola chiave...";
            this.btnAddKeyword.Click += new System.EventHandler(this.btnAddKeyword_Click);
            // 
            // btnAddFreeText
            // 
            this.btnAddFreeText.AutoSize = true;
            this.btnAddFreeText.Text = "Testo libero...";
            this.btnAddFreeText.Click += new System.EventHandler(this.btnAddFreeText_Click);
            // 
            // btnDeleteAnnotation
            // 
            this.btnDeleteAnnotation.AutoSize = true;
            this.btnDeleteAnnotation.Text = "Elimina";
            this.btnDeleteAnnotation.Click += new System.EventHandler(this.btnDeleteAnnotation_Click);
            // 
            // btnFind
            // 
            this.btnFind.AutoSize = true;
            this.btnFind.Text = "Trova...";
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            // 
            // grpSegments
            // 
            this.grpSegments.Controls.Add(this.lvSegments);
            this.grpSegments.Controls.Add(this.pnlSegmentButtons);
            this.grpSegments.Dock = System.Windows.Forms.DockStyle.Top;
            this.grpSegments.Height = 230;
            this.grpSegments.Text = "Segmenti";
            // 
            // lvSegments
            // 
            this.lvSegments.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
            this.lvSegments.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvSegments.FullRowSelect = true;
            this.lvSegments.HideSelection = false;
            this.lvSegments.MultiSelect = false;
            this.lvSegments.View = System.Windows.Forms.View.Details;
            this.lvSegments.SelectedIndexChanged += new System.EventHandler(this.lvSegments_SelectedIndexChanged);
            this.lvSegments.DoubleClick += new System.EventHandler(this.lvSegments_DoubleClick);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Inizio";
            this.columnHeader3.Width = 130;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Fine";
            this.columnHeader4.Width = 130;
            // 
            // pnlSegmentButtons
            // 
            this.pnlSegmentButtons.AutoSize = true;
            this.pnlSegmentButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlSegmentButtons.Controls.Add(this.btnCreateSegments);
            this.pnlSegmentButtons.Controls.Add(this.btnDeleteSegment);
            this.pnlSegmentButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            // 
            // btnCreateSegments
            // 
            this.btnCreateSegments.AutoSize = true;
            this.btnCreateSegments.Text = "Crea segmenti...";
            this.btnCreateSegments.Click += new System.EventHandler(this.btnCreateSegments_Click);
            // 
            // btnDeleteSegment
            // 
            this.btnDeleteSegment.AutoSize = true;
            this.btnDeleteSegment.Text = "Elimina";
            this.btnDeleteSegment.Click += new System.EventHandler(this.btnDeleteSegment_Click);
            // 
            // grpMedia
            // 
            this.grpMedia.Controls.Add(this.lbMedia);
            this.grpMedia.Dock = System.Windows.Forms.DockStyle.Top;
            this.grpMedia.Height = 100;
            this.grpMedia.Text = "Media";
            // 
            // lbMedia
            // 
            this.lbMedia.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbMedia.IntegralHeight = false;
            this.lbMedia.SelectedIndexChanged += new System.EventHandler(this.lbMedia_SelectedIndexChanged);
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.Add(this.grpCreation);
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlRight.Width = 260;
            // 
            // grpCreation
            // 
            this.grpCreation.Controls.Add(this.pgCreation);
            this.grpCreation.Controls.Add(this.pnlCreationButtons);
            this.grpCreation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpCreation.Text = "Creazione";
            // 
            // pgCreation
            // 
            this.pgCreation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgCreation.ToolbarVisible = false;
            // 
            // pnlCreationButtons
            // 
            this.pnlCreationButtons.AutoSize = true;
            this.pnlCreationButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlCreationButtons.Controls.Add(this.btnAddTitle);
            this.pnlCreationButtons.Controls.Add(this.btnAddCreator);
            this.pnlCreationButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            // 
            // btnAddTitle
            // 
            this.btnAddTitle.AutoSize = true;
            this.btnAddTitle.Text = "Aggiungi titolo";
            this.btnAddTitle.Click += new System.EventHandler(this.btnAddTitle_Click);
            // 
            // btnAddCreator
            // 
            this.btnAddCreator.AutoSize = true;
            this.btnAddCreator.Text = "Aggiungi creatore";
            this.btnAddCreator.Click += new System.EventHandler(this.btnAddCreator_Click);
            // 
            // pnlCentre
            // 
            this.pnlCentre.Controls.Add(this.pnlPlayer);
            this.pnlCentre.Controls.Add(this.pnlControls);
            this.pnlCentre.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // pnlPlayer
            // 
            this.pnlPlayer.BackColor = System.Drawing.Color.Black;
            this.pnlPlayer.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // pnlControls
            // 
            this.pnlControls.Controls.Add(this.tbPosition);
            this.pnlControls.Controls.Add(this.lblTime);
            this.pnlControls.Controls.Add(this.lblVolume);
            this.pnlControls.Controls.Add(this.tbVolume);
            this.pnlControls.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlControls.Height = 45;
            // 
            // tbPosition
            // 
            this.tbPosition.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbPosition.Maximum = 1;
            this.tbPosition.TickStyle = System.Windows.Forms.TickStyle.None;
            this.tbPosition.Scroll += new System.EventHandler(this.tbPosition_Scroll);
            // 
            // lblTime
            // 
            this.lblTime.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblTime.Text = "0:00:00";
            this.lblTime.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblTime.Width = 70;
            // 
            // lblVolume
            // 
            this.lblVolume.Dock = System.Windows.Forms.DockStyle.Right;
            this.lblVolume.Text = "Volume";
            this.lblVolume.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblVolume.Width = 50;
            // 
            // tbVolume
            // 
            this.tbVolume.Dock = System.Windows.Forms.DockStyle.Right;
            this.tbVolume.Maximum = 100;
            this.tbVolume.TickStyle = System.Windows.Forms.TickStyle.None;
            this.tbVolume.Value = 100;
            this.tbVolume.Width = 110;
            this.tbVolume.Scroll += new System.EventHandler(this.tbVolume_Scroll);
            // 
            // timer
            // 
            this.timer.Interval = 250;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            // 
            // splitter2
            // 
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Left;
            // 
            // AnnotationForm
            // 
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.pnlCentre);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.pnlRight);
            this.Controls.Add(this.splitter2);
            this.Controls.Add(this.pnlLeft);
            this.Controls.Add(this.toolStrip);
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AnnotationForm_FormClosed);
            this.Shown += new System.EventHandler(this.AnnotationForm_Shown);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.pnlLeft.ResumeLayout(false);
            this.grpAnnotations.ResumeLayout(false);
            this.grpAnnotations.PerformLayout();
            this.pnlAnnotationButtons.ResumeLayout(false);
            this.pnlAnnotationButtons.PerformLayout();
            this.grpSegments.ResumeLayout(false);
            this.grpSegments.PerformLayout();
            this.pnlSegmentButtons.ResumeLayout(false);
            this.pnlSegmentButtons.PerformLayout();
            this.grpMedia.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            this.grpCreation.ResumeLayout(false);
            this.grpCreation.PerformLayout();
            this.pnlCreationButtons.ResumeLayout(false);
            this.pnlCreationButtons.PerformLayout();
            this.pnlCentre.ResumeLayout(false);
            this.pnlControls.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tbPosition)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbVolume)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Media and player
        private void lbMedia_SelectedIndexChanged(object sender, EventArgs e)
        {
            IAVMedia media = lbMedia.SelectedItem as IAVMedia;
            // Reselecting the media already loaded does nothing, so the player is not torn down
            // and reloaded.
            if (media == null || media == _media)
                return;
            // The old player and its controls are released before the new media is set, so only
            // one player is ever attached to the panel.
            ReleasePlayer();
            _media = media;
            FillSegments();
            IDataStream dataStream = (IDataStream)media;
            // The position bar works in whole seconds; a media of 90.6 s gets a maximum of 90, and
            // a zero-length one still gets 1.
            tbPosition.Maximum = Math.Max(1, (int)(media.EndTime - media.StartTime).TotalSeconds);
            try
            {
                // For a YouTube URL a Flash control is created and placed in the panel before
                // Init; any other URL gets a VLC or MPlayer player, chosen by the settings, that
                // uses the panel itself.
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
                // The timer starts only after a successful load, so timer_Tick can read _player
                // without checking it for null.
                timer.Start();
            }
            catch (Exception ex)
            {
                // A player that failed to start or load is not called again.
                _player = null;
                ShowError("Impossibile riprodurre il media", ex);
            }
        }

        private void btnPlay_Click(object sender, EventArgs e)
        {
            if (_player != null)
                _player.Play();
        }

        private void btnPause_Click(object sender, EventArgs e)
        {
            if (_player != null)
                _player.Pause();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            if (_player != null)
                _player.Stop();
        }

        private void tbVolume_Scroll(object sender, EventArgs e)
        {
            if (_player != null)
            {
                try
                {
                    // The bar runs from 0 to 100 and starts at 100.
                    _player.SetVolume(tbVolume.Value);
                }
                catch (Exception ex)
                {
                    ShowError("Impossibile impostare il volume", ex);
                }
            }
        }

        private void AnnotationForm_Shown(object sender, EventArgs e)
        {
            // Depends on Open having filled the list; selecting index 0 raises
            // SelectedIndexChanged, which loads the first media.
            if (lbMedia.Items.Count > 0)
                lbMedia.SelectedIndex = 0;
        }

        private void ReleasePlayer()
        {
            // The timer is stopped before the player is released, so no tick reads a released
            // player.
            timer.Stop();
            if (_player != null)
            {
                _player.Release();
                _player = null;
            }
            // Disposing a child removes it from the collection, so the loop ends once every player
            // control, such as the Flash control, is gone.
            while (pnlPlayer.Controls.Count > 0)
                pnlPlayer.Controls[0].Dispose();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            int time = _player.GetTime();
            // Ticks every 250 ms but raises the event only when the time differs, passing both the
            // previous and the new time.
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
            // Milliseconds become seconds and are clamped to the bar's range; at 95000 ms on a bar
            // with maximum 90 the value is 90.
            tbPosition.Value = Math.Max(tbPosition.Minimum, Math.Min(tbPosition.Maximum, e.NewTime / 1000));
        }

        private void tbPosition_Scroll(object sender, EventArgs e)
        {
            // Converts the bar's seconds back to milliseconds; a drag to 42 seeks to 42000.
            if (_player != null)
                _player.SetTime(tbPosition.Value * 1000);
        }

        private void btnSaveFrame_Click(object sender, EventArgs e)
        {
            if (_player == null)
                return;
            Image frame;
            try
            {
                frame = _player.GetFrame();
            }
            catch (Exception ex)
            {
                ShowError("Nessun fotogramma disponibile", ex);
                return;
            }
            // A player may return no frame without throwing, so null gets its own message.
            if (frame == null)
            {
                MessageBox.Show("Nessun fotogramma disponibile", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Immagini PNG (*.png)|*.png";
            if (dlg.ShowDialog(this) == DialogResult.OK)
                frame.Save(dlg.FileName, ImageFormat.Png);
            // The frame is disposed whether the user saved it or cancelled.
            frame.Dispose();
        }

        private void AnnotationForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing releases the player and stops the timer, so nothing keeps playing after the
            // form is gone.
            ReleasePlayer();
        }

        private static string FormatTime(double ms)
        {
            // Hours are not wrapped at 24; 3725000 ms gives "1:02:05".
            TimeSpan ts = TimeSpan.FromMilliseconds(ms);
            return String.Format("{0}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
        }
        #endregion

        #region Segments
        private IAVSegment SelectedSegment
        {
            // Lists allow only one selection, so the first selected row's Tag is the selected
            // segment.
            get { return lvSegments.SelectedItems.Count > 0 ? (IAVSegment)lvSegments.SelectedItems[0].Tag : null; }
        }

        private void FillSegments()
        {
            // Rebuilding clears the selection, so the FillAnnotations call below always leaves the
            // annotation list empty.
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
                // Tags are compared by reference with the segment passed in.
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
            // Segments are added after any that already exist; the list is then rebuilt and the
            // first new one is selected.
            List<IAVSegment> segments = CreateSegments(_media, dlg.Count, dlg.StartTime, dlg.Duration);
            FillSegments();
            SelectSegment(segments[0]);
        }

        private void btnDeleteSegment_Click(object sender, EventArgs e)
        {
            if (SelectedSegment == null)
                return;
            // Deletes by the segment's Id; rebuilding the list afterwards clears both the
            // selection and the annotation list.
            _media.DeleteSegment(SelectedSegment.Id);
            FillSegments();
        }

        private void lvSegments_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillAnnotations();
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
            // One row is added for each inner annotation, but its Tag holds the enclosing text
            // annotation, so deleting a row removes every annotation that text annotation holds.
            foreach (AVTextAnnotation textAnnotation in SelectedSegment.GetTextAnnotationList())
            {
                foreach (AVAnnotation annotation in textAnnotation.GetAnnotationList())
                {
                    ListViewItem item;
                    if (annotation is AVKeywordAnnotation)
                    {
                        List<string> keywords = new List<string>();
                        foreach (AVKeyword keyword in ((AVKeywordAnnotation)annotation).GetKeywordList())
                            keywords.Add(keyword.Keyword);
                        item = new ListViewItem(new string[] { "Parola chiave", String.Join(", ", keywords) });
                    }
                    else
                    {
                        // Any annotation that is not a keyword annotation is shown as free text.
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
            // Each keyword gets its own text annotation holding one keyword annotation in the
            // keyword's language, and it is put into the segment only after being filled.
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
            // The answer comes back trimmed, so blank or whitespace-only text, like a cancel, adds
            // nothing.
            string text = AskText("Testo libero", "Testo dell'annotazione", true);
            if (String.IsNullOrEmpty(text))
                return;
            AVTextAnnotation textAnnotation = SelectedSegment.CreateTextAnnotation(null);
            // Free text is always tagged with the language "it".
            textAnnotation.PutAnnotation(textAnnotation.CreateFreeTextAnnotation(text, "it"));
            SelectedSegment.PutTextAnnotation(textAnnotation);
            FillAnnotations();
        }

        private void btnDeleteAnnotation_Click(object sender, EventArgs e)
        {
            if (SelectedSegment == null || lvAnnotations.SelectedItems.Count == 0)
                return;
            // Deletes by the Id of the text annotation in the row's Tag, not of the single row
            // shown.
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
            // With no selection IndexOf gives -1, so the search starts at index 0. With 5 segments
            // and the third selected, indices 3, 4, 0, 1, 2 are checked, the selected one last; an
            // empty list skips the loop and shows the message.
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
            // Reports to the user as well as returning the result, so callers only need to return
            // on false.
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
                // Keywords from all the project's thesauri go into one list; a failure reading any
                // one of them cancels the whole pick.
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
            // Sorted case-insensitively in the current culture, so keywords from different
            // thesauri are interleaved alphabetically.
            keywords.Sort(new Comparison<AVKeyword>(CompareKeywords));
            object[] items = new object[keywords.Count];
            for (int i = 0; i < keywords.Count; i++)
                items[i] = new KeywordItem(keywords[i]);

            InputDialog dlg = new InputDialog();
            dlg.Text = "Scegli una parola chiave";
            dlg.SetItems(items);
            if (dlg.ShowDialog(this) != DialogResult.OK || dlg.SelectedItem == null)
                return null;
            return ((KeywordItem)dlg.SelectedItem).Keyword;
        }

        private static int CompareKeywords(AVKeyword a, AVKeyword b)
        {
            return String.Compare(a.Keyword, b.Keyword, StringComparison.CurrentCultureIgnoreCase);
        }

        private class KeywordItem
        {
            public AVKeyword Keyword;

            public KeywordItem(AVKeyword keyword)
            {
                Keyword = keyword;
            }

            public override string ToString()
            {
                return String.Format("{0} ({1})", Keyword.Keyword, Keyword.Language);
            }
        }

        private string AskText(string title, string prompt, bool multiline)
        {
            InputDialog dlg = new InputDialog();
            dlg.Text = title;
            dlg.Prompt = prompt;
            dlg.Multiline = multiline;
            // Returns null on cancel and the trimmed value on OK.
            return dlg.ShowDialog(this) == DialogResult.OK ? dlg.Value.Trim() : null;
        }
        #endregion

        #region Creation and save
        private void btnAddTitle_Click(object sender, EventArgs e)
        {
            // Appends an empty title and refreshes the grid so the new entry appears for editing.
            _content.Creation.Title.Add(new LangText());
            pgCreation.Refresh();
        }

        private void btnAddCreator_Click(object sender, EventArgs e)
        {
            // Appends an empty creator the same way, for the user to fill in the grid.
            _content.Creation.Creator.Add(new Creator());
            pgCreation.Refresh();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                // Writes the whole content, creation and segments included, in one call; the wait
                // cursor is restored in the finally block even when the save fails.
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
            // Puts the exception's message on a new line after the context message, with the
            // form's title as caption.
            MessageBox.Show(String.Format("{0}:\n{1}", message, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion
    }
}

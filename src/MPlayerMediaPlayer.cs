/*
 * Adapts an mPlayerWrapper process to IMediaPlayer, keeping playback status as a string that State
 * maps to MediaPlayerState values. Init gives the wrapper the host control's window handle and
 * starts its process. Load then opens media left paused and raises OnPlayerReady: local files and
 * Flash URLs load directly, while other URLs go through a per-user cache, downloading
 * asynchronously first when needed and calling Load again with the cached file once the download
 * finishes. Wrapper position reports are stored for GetTime, and end of stream is reported to
 * listeners before the player returns to idle.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.ComponentModel;

namespace AVIndexer
{
    internal class MPlayerMediaPlayer : IMediaPlayer
    {
        /// <summary>
        /// Status is kept as a string and mapped to a player state in State; any unlisted value,
        /// such as "error" after a failed download, reads as Error.
        /// </summary>
        private string _status = "idle";
        /// <summary>
        /// Handle of the control passed to Init, forwarded to the wrapper.
        /// </summary>
        private IntPtr _windowHandle = IntPtr.Zero;
        private mPlayerWrapper _mplayer;
        /// <summary>
        /// Set on every Load call, so after a cached or downloaded file is opened it holds the
        /// local cache Uri rather than the remote one.
        /// </summary>
        private Uri _urlToPlay;
        /// <summary>
        /// The most recent download, kept so Release can cancel it; each Download replaces it.
        /// </summary>
        private WebClient _webClient;
        /// <summary>
        /// Last position reported through PositionChanged, returned by GetTime.
        /// </summary>
        private int _currentPosition;

        public event MPlayerMediaPlayer.PlayerReadyHandler OnPlayerReady;
        public event OnEndOfStreamHandler OnEndOfStream;
        
        public delegate void PlayerReadyHandler();        

        /// <summary>
        /// Unlike the path constructor, this one subscribes to none of the wrapper's events, so
        /// position updates and end of stream are not forwarded.
        /// </summary>
        public MPlayerMediaPlayer()
        {
            _mplayer = new mPlayerWrapper("");
        }

        public MPlayerMediaPlayer(string path)
        {
            _mplayer = new mPlayerWrapper(path);
            _mplayer.PositionChanged +=new mPlayerWrapper.mPlayerWrapperEventHandler(_mplayer_PositionChanged);
            _mplayer.VideoExited += new mPlayerWrapper.mPlayerWrapperEventHandler(_mplayer_VideoExited);
            _mplayer.OnEndOfStream += new OnEndOfStreamHandler(_mplayer_OnEndOfStream);
        }

        public void _mplayer_PositionChanged(object sender, mPlayerWrapper.mPlayerWrapperEvent e)
        {
            _currentPosition = e.Value;
        }

        public void _mplayer_VideoExited(object sender, mPlayerWrapper.mPlayerWrapperEvent e)
        {
        }

        /// <summary>
        /// Status is set to eof before listeners run, so they see State as Ended, and Play, Stop
        /// and Pause are ignored during the callback; slave mode is then re-entered and the status
        /// returns to idle.
        /// </summary>
        public void _mplayer_OnEndOfStream()
        {
            _status = "eof";
            if (OnEndOfStream != null)
                OnEndOfStream();
            _mplayer.enterSlaveMode();
            _status = "idle";
        } 

        public string Version
        {
            get { return _mplayer.version; }
        }

        #region IMediaPlayer Members

        public void Init(System.Windows.Forms.Control parent)
        {
            // Reading Handle makes Windows Forms create the control's window if it does not exist
            // yet.
            _windowHandle = parent.Handle;
            _mplayer.WindowHandle = _windowHandle;
            _mplayer.startProcess();
            // Info and error messages from the process are only written to the console.
            _mplayer.onInfo += new mPlayerWrapper.debugInfo(OnInfo);
            _mplayer.onError += new mPlayerWrapper.errorOccurred(OnError);
            _mplayer.onFrameCaptured += new mPlayerWrapper.frameCaptured(OnFrameCaptured);
        }

        private void OnInfo(string info)
        {
            Console.Out.WriteLine(info);
        }

        private void OnError(string error)
        {
            Console.Out.WriteLine(error);
        }

        private void OnFrameCaptured(string fileName)
        {
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Console.Out.WriteLine("{0} {1}", sender, e.PropertyName);
        }

        public void Release()
        {
            // A download still running would load its file into the mplayer that has quit.
            if (_webClient != null)
                _webClient.CancelAsync();
            // Playback is stopped before the wrapper leaves slave mode.
            _mplayer.stop();
            _mplayer.exitSlaveMode();
        }

        public MediaPlayerState State
        {
            get
            {
                if (_status == "playing")
                    return MediaPlayerState.Playing;
                else if (_status == "paused")
                    return MediaPlayerState.Paused;
                else if (_status == "stopped")
                    return MediaPlayerState.Stopped;
                else if (_status == "idle")
                    return MediaPlayerState.Idle;
                else if (_status == "eof")
                    return MediaPlayerState.Ended;
                else if (_status == "caching")
                    return MediaPlayerState.Caching;
                else
                    return MediaPlayerState.Error;
            }
        }

        /// <summary>
        /// Ended and Error stay in effect until a new Load sets another status, for example paused,
        /// or caching when a download starts.
        /// </summary>
        public void Play()
        {
            // Ended and Error both ignore playback commands.
            if (this.State == MediaPlayerState.Ended || this.State == MediaPlayerState.Error)
                return;
            _mplayer.play();
            _status = "playing";
        }

        public void Stop()
        {
            if (this.State == MediaPlayerState.Ended || this.State == MediaPlayerState.Error)
                return;
            _mplayer.stop();
            _status = "stopped";
        }

        public void Pause()
        {
            if (this.State == MediaPlayerState.Ended || this.State == MediaPlayerState.Error)
                return;
            _mplayer.pause();
            _status = "paused";
        }

        /// <summary>
        /// Only the Flash MIME type streams directly; any other value, including null and the "?/?"
        /// placeholder, is cached first.
        /// </summary>
        private bool FormatRequiresCaching(string mimeType)
        {
            if (mimeType == "application/x-shockwave-flash")
                return false;
            else 
                return true;
        }


        public void Load(Uri mediaLocator,string mimeType)
        {
            _urlToPlay = mediaLocator;
            if (mediaLocator.IsFile)
            {
                string fileName = mediaLocator.LocalPath.Replace('\\','/');
                _mplayer.loadfile(string.Format("\"{0}\"", fileName));
                // Pausing right after loading leaves the media ready but not running, matching the
                // paused status.
                _mplayer.pause();
                _status = "paused";
                if (OnPlayerReady != null)
                    OnPlayerReady();
            }
            else
            {
                if (FormatRequiresCaching(mimeType))
                {
                    string filename = null;
                    if (UrlIsCached(mediaLocator,out filename))
                    {
                        // The cache file Uri is a file Uri, so this call takes the local-file
                        // branch.
                        Load(new Uri(filename),mimeType);
                    }
                    else
                    {
                        // Returns at once; the player is opened later in
                        // _webClient_DownloadFileCompleted.
                        Download(mediaLocator);
                    }
                }
                else
                {
                    // Direct streams are passed as the absolute URI without quotes.
                    _mplayer.loadfile(mediaLocator.AbsoluteUri);
                    _mplayer.pause();
                    _status = "paused";
                    if (OnPlayerReady != null)
                        OnPlayerReady();
                 }
            }
        }

        /// <summary>
        /// A failed or cancelled download leaves the player in Error; a new Load downloads again.
        /// </summary>
        private void _webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            if (e.Error == null)
            {
                // UserState is the final cache file name passed as the third argument to
                // DownloadFileAsync.
                string cacheFileName = (string)e.UserState;
                File.Move(cacheFileName + ".part", cacheFileName);
                // The MIME type is a placeholder; a file Uri never reaches the caching check.
                Load(new Uri(cacheFileName),"?/?");
            }
            else
                _status = "error";
        }

        /// <summary>
        /// Builds ApplicationData\AVIndexer\Media Cache\ plus the URL's hash code as eight
        /// upper-case hex digits; for example, a hash of 255 gives 000000FF.
        /// </summary>
        private string GetCacheFileName(Uri url)
        {
            string companyName = "AVIndexer";
            string roamingUserPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string companyDirectory = Path.Combine(roamingUserPath, companyName);
            string cachePath = Path.Combine(companyDirectory, "Media Cache");

            if (!Directory.Exists(cachePath))
            {
                // CreateDirectory also creates the AVIndexer folder if it is missing.
                Directory.CreateDirectory(cachePath);
            }
            string cachedFilename = Path.Combine(cachePath, url.AbsoluteUri.GetHashCode().ToString("X8"));
            return cachedFilename;
        }

        private bool UrlIsCached(Uri url, out string filename)
        {
            filename = GetCacheFileName(url);

            // A download is written beside the cache file and moved to it once complete, so an
            // interrupted one does not count as cached.
            return File.Exists(filename);

        }

        private void Download(Uri url)
        {
            // Status becomes caching before the download starts, so State reports Caching for the
            // whole download.
            _status = "caching";
            string fileName = GetCacheFileName(url);
            _webClient = new WebClient();
            _webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(_webClient_DownloadFileCompleted);
            // The download writes to name.part and passes the final name as user state for the
            // completion handler.
            _webClient.DownloadFileAsync(url, fileName + ".part", fileName);
        }

        public int GetDuration()
        {
            return 0;
        }

        public int GetTime()
        {
            // The reply arrives through PositionChanged, so the value returned may come from an
            // earlier report unless the wrapper raises that event before getTimePos returns.
            _mplayer.getTimePos();
            return _currentPosition;
        }

        public void SetTime(int ms)
        {
            // The wrapper takes seconds; for example, 1500 ms becomes 1.5.
            _mplayer.setTimePosition(ms / 1000D);
        }

        public int GetVolume()
        {
            return 0;
        }

        public void SetVolume(int vol)
        {
            _mplayer.volume(vol);
        }

        public Image GetFrame()
        {
            // The screenshot is taken as a file named shot*.png in mplayer's directory; the newest
            // one by creation time is taken as this frame.
            _mplayer.screenshot(0);

            string mplayerDir = Path.GetDirectoryName(_mplayer.mPlayerPath);
            DirectoryInfo dir = new DirectoryInfo(mplayerDir);
            DateTime dt = DateTime.MinValue;
            FileInfo shot = null;
            foreach (FileInfo file in dir.GetFiles("shot*.png"))
            {
                if (file.CreationTime > dt)
                {
                    shot = file;
                    dt = file.CreationTime;
                }
            }
            if (shot != null && shot.Exists)
            {
                try
                {
                    // Read into memory and deleted, so that a later capture that fails does
                    // not find this one.
                    Image frame = Image.FromStream(new MemoryStream(File.ReadAllBytes(shot.FullName)));
                    // Deleting the file removes it from the shot*.png search, so a later capture
                    // that fails cannot return this frame again.
                    shot.Delete();
                    return frame;
                }
                catch (Exception)
                {
                    // Any read or decode failure gives a null frame, the same result as finding no
                    // shot file.
                    return null;
                }
            }
            return null;
        }
        #endregion
    }
}

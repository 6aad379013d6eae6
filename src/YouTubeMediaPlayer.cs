/*
 * Adapts an embedded Flash control to IMediaPlayer. Playback, cueing, seeking and volume are
 * passed on to a YouTubePlayerProxy built around that control. Times convert between the proxy's
 * seconds and the interface's milliseconds. Frames are grabbed by copying the control's on-screen
 * pixels into a bitmap with GDI BitBlt. Init must run before any other member except the event,
 * because every other member uses the fields it sets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AVIndexer
{
    class YouTubeMediaPlayer : IMediaPlayer
    {
        AxShockwaveFlashObjects.AxShockwaveFlash _axSWF;
        YouTubePlayerProxy _youTubePlayerProxy;

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, Int32 dwRop);

        #region IMediaPlayer Members

        /// <summary>
        /// The check compares exact types, so a subclass of AxShockwaveFlash is rejected too.
        /// </summary>
        public void Init(Control control)
        {
            if (control.GetType() == typeof(AxShockwaveFlashObjects.AxShockwaveFlash))
            {
                _axSWF = (AxShockwaveFlashObjects.AxShockwaveFlash)control;
                _youTubePlayerProxy = new YouTubePlayerProxy(_axSWF);
            }
            else
            {
                throw new Exception("Il parametro 'control' del metodo 'public void Init(Control contro)' della classe 'YouTubeMediaPlayer' deve essere di tipo 'AxShockwaveFlashObjects.AxShockwaveFlash'");
            }
        }

        private event OnEndOfStreamHandler onEndOfStream;
        /// <summary>
        /// The accessors lock on the instance so that subscribers added or removed from different
        /// threads are not lost.
        /// </summary>
        public event OnEndOfStreamHandler OnEndOfStream
        {
            add
            {
                lock (this)
                {
                    onEndOfStream += value;
                }
            }
            remove
            {
                lock (this)
                {
                    onEndOfStream -= value;
                }
            }
        }

        public void Release()
        {
        }

        public void Play()
        {
            _youTubePlayerProxy.PlayVideo();
        }

        public void Stop()
        {
            _youTubePlayerProxy.StopVideo();
        }

        public void Pause()
        {
            _youTubePlayerProxy.PauseVideo();
        }

        public void Load(Uri mediaLocator, string mimeType)
        {
            // Only the absolute URI is used, with a start time of 0; mimeType is ignored.
            _youTubePlayerProxy.CueVideoByUrl(mediaLocator.AbsoluteUri, 0);
        }

        public int GetDuration()
        {
            double sec = _youTubePlayerProxy.GetDuration();
            // The proxy reports seconds as a double, and the cast truncates the scaled value, so
            // 12.3456 s becomes 12345 ms.
            return (int)(sec * 1000);
        }

        public int GetTime()
        {
            double sec = _youTubePlayerProxy.GetCurrentTime();
            return (int)(sec * 1000);
        }

        public void SetTime(int ms)
        {
            // Dividing by 1000.0 keeps the fraction, so 1500 ms becomes 1.5 s, where integer
            // division would give 1.
            double sec = ms / 1000.0;
            _youTubePlayerProxy.SeekTo(sec, true);
        }

        public System.Drawing.Image GetFrame()
        {
            Bitmap bmBitmap = new Bitmap(1, 1);     // in caso di errore durante l'estrazione di un frame lo metto così per evitare errori di sintassi sotto
            int nWidth = 0;
            int nHeight = 0;
            // SRCCOPY is the GDI raster operation that copies source pixels unchanged.
            Int32 SRCCOPY = 0x00CC0020;

            using (Graphics _mGraphics = _axSWF.CreateGraphics())
            {
                nWidth = _axSWF.Width;
                nHeight = _axSWF.Height;

                // fremi immagine del media player
                bmBitmap = new Bitmap(_axSWF.Width, _axSWF.Height, _mGraphics);

                using (Graphics _memoryGraphics = System.Drawing.Graphics.FromImage(bmBitmap))
                {
                    // Each device context is acquired from its Graphics object and released after
                    // the copy, before the using blocks dispose them.
                    IntPtr _dc1 = _mGraphics.GetHdc();
                    IntPtr _dc2 = _memoryGraphics.GetHdc();
                    BitBlt(_dc2, 0, 0, nWidth, nHeight, _dc1, 0, 0, SRCCOPY);
                    _mGraphics.ReleaseHdc(_dc1);
                    _memoryGraphics.ReleaseHdc(_dc2);
                }
            }

            return bmBitmap;
        }

        public int GetVolume()
        {
            return _youTubePlayerProxy.GetVolume();
        }

        public void SetVolume(int vol)
        {
            _youTubePlayerProxy.SetVolume(vol);
        }

        public MediaPlayerState State
        {
            get { return MediaPlayerState.Idle; }
        }

        #endregion
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace AVIndexer
{
    public enum MediaPlayerState { Idle, Caching, Playing, Paused, Stopped, Ended, Error }

    public delegate void OnEndOfStreamHandler();

    /// <summary>
    /// A player that shows its media in a control; times are in milliseconds.
    /// </summary>
    public interface IMediaPlayer
    {
        event OnEndOfStreamHandler OnEndOfStream;
        void Init(Control control);
        void Release();
        void Load(Uri mediaLocator, string mimeType);
        void Play();
        void Stop();
        void Pause();
        int GetTime();
        void SetTime(int ms);
        void SetVolume(int vol);
        Image GetFrame();
    }
}

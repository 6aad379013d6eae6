using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

namespace AVIndexer
{
  /// <summary>
  /// Holds native libvlc handles; each is IntPtr.Zero until created and is reset to zero after
  /// release.
  /// </summary>
  class VLCPlayerWrapper : IMediaPlayer
  {
    private IntPtr _whnd = IntPtr.Zero;
    private IntPtr _instance = IntPtr.Zero;
    private IntPtr _player = IntPtr.Zero;
    private IntPtr _media = IntPtr.Zero;
    private LibVlc.libvlc_callback_t _endReached;

    /// <summary>
    /// The window handle is taken on every call, but the libvlc instance is created only once.
    /// </summary>
    public void Init(Control control)
    {
      _whnd = control.Handle;
      if (_instance == IntPtr.Zero)
      {
        libvlc_exception_t libvlc_exception_t = new libvlc_exception_t();
        LibVlc.libvlc_exception_init(ref libvlc_exception_t);

        // The plugin path is fixed for Windows VLC; libvlc 3 has no such option and ignores it.
        var args = new[] { "-I", "dummy", "--ignore-config", "--plugin-path=C:\\Programmi\\VideoLAN\\VLC\\plugins", "--vout-filter=deinterlace", "--deinterlace-mode=blend" };
        _instance = LibVlc.libvlc_new(args.Length, args, ref libvlc_exception_t);

        Raise(ref libvlc_exception_t);
      }
    }

    #region IMediaPlayer Members

    public event OnEndOfStreamHandler OnEndOfStream;

    /// <summary>
    /// The player is released before the instance it was created from.
    /// </summary>
    public void Release()
    {
      if (_player != IntPtr.Zero)
      {
        LibVlc.libvlc_media_player_release(_player);
        _player = IntPtr.Zero;
      }

      if (_instance != IntPtr.Zero)
      {
        LibVlc.libvlc_release(_instance);
        _instance = IntPtr.Zero;
      }
    }

    /// <summary>
    /// Local files are passed to libvlc as plain paths and other URIs as absolute URIs. Init must
    /// have run first so that _instance is set.
    /// </summary>
    public void Load(Uri mediaLocator, string mimeType)
    {
      string file = mediaLocator.AbsoluteUri;
      if (mediaLocator.IsFile) file = mediaLocator.LocalPath;

      libvlc_exception_t libvlc_exception_t = new libvlc_exception_t();
      LibVlc.libvlc_exception_init(ref libvlc_exception_t);

      _media = LibVlc.libvlc_media_new(_instance, file, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);

      // A player made by an earlier Load is released before the new one takes its place.
      if (_player != IntPtr.Zero)
        LibVlc.libvlc_media_player_release(_player);
      _player = LibVlc.libvlc_media_player_new_from_media(_media, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);

      _endReached = new LibVlc.libvlc_callback_t(OnEndReached);
      IntPtr events = LibVlc.libvlc_media_player_event_manager(_player, ref libvlc_exception_t);
      LibVlc.libvlc_event_attach(events, LibVlc.libvlc_MediaPlayerEndReached, _endReached, IntPtr.Zero, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);

      // The media handle is released as soon as the player has been created from it; the player is
      // expected to keep its own reference.
      LibVlc.libvlc_media_release(_media);

    }

    public void Play()
    {
      libvlc_exception_t libvlc_exception_t = new libvlc_exception_t();
      LibVlc.libvlc_exception_init(ref libvlc_exception_t);

      // Set the window where the video is shown.
      LibVlc.libvlc_media_player_set_hwnd(_player, _whnd, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);

      // Play it.
      LibVlc.libvlc_media_player_play(_player, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);

    }

    public void Stop()
    {
      var libvlc_exception_t = new libvlc_exception_t();
      LibVlc.libvlc_exception_init(ref libvlc_exception_t);
      LibVlc.libvlc_media_player_stop(_player, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);
    }

    public void Pause()
    {
      var libvlc_exception_t = new libvlc_exception_t();
      LibVlc.libvlc_exception_init(ref libvlc_exception_t);
      LibVlc.libvlc_media_player_pause(_player, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);
    }

    public int GetDuration()
    {
      var libvlc_exception_t = new libvlc_exception_t();
      LibVlc.libvlc_exception_init(ref libvlc_exception_t);
      long len =  LibVlc.libvlc_media_player_get_length(_player, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);
      // The length is a long from libvlc and is narrowed to int here.
      return (int) len;
    }

    public int GetTime()
    {
      var libvlc_exception_t = new libvlc_exception_t();
      LibVlc.libvlc_exception_init(ref libvlc_exception_t);
      long time = LibVlc.libvlc_media_player_get_time(_player, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);
      return (int)time;
    }

    public void SetTime(int time)
    {
      var libvlc_exception_t = new libvlc_exception_t();
      LibVlc.libvlc_exception_init(ref libvlc_exception_t);
      LibVlc.libvlc_media_player_set_time(_player, time, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);
    }

    public int GetVolume()
    {
      var libvlc_exception_t = new libvlc_exception_t();
      LibVlc.libvlc_exception_init(ref libvlc_exception_t);
      int vol = LibVlc.libvlc_audio_get_volume(_player, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);
      return vol;
    }

    public void SetVolume(int vol)
    {
      var libvlc_exception_t = new libvlc_exception_t();
      LibVlc.libvlc_exception_init(ref libvlc_exception_t);
      LibVlc.libvlc_audio_set_volume(_player, vol, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);
    }

    /// <summary>
    /// libvlc writes a snapshot of the video shown to a temporary file, which is read into memory
    /// and deleted. With no video shown, libvlc's error is thrown.
    /// </summary>
    public Image GetFrame()
    {
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
      var libvlc_exception_t = new libvlc_exception_t();
      LibVlc.libvlc_exception_init(ref libvlc_exception_t);
      LibVlc.libvlc_video_take_snapshot(_player, file, 0, 0, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);
      if (!File.Exists(file))
        return null;
      Image frame = Image.FromStream(new MemoryStream(File.ReadAllBytes(file)));
      File.Delete(file);
      return frame;
    }

    // libvlc 3's states in order: NothingSpecial, Opening, Buffering, Playing, Paused, Stopped,
    // Ended, Error.
    private static MediaPlayerState[] _states = { MediaPlayerState.Idle, MediaPlayerState.Caching,
      MediaPlayerState.Caching, MediaPlayerState.Playing, MediaPlayerState.Paused, MediaPlayerState.Stopped,
      MediaPlayerState.Ended, MediaPlayerState.Error };

    /// <summary>
    /// Idle until Load has made a player.
    /// </summary>
    public MediaPlayerState State
    {
      get
      {
        if (_player == IntPtr.Zero)
          return MediaPlayerState.Idle;
        var libvlc_exception_t = new libvlc_exception_t();
        LibVlc.libvlc_exception_init(ref libvlc_exception_t);
        int state = LibVlc.libvlc_media_player_get_state(_player, ref libvlc_exception_t);
        Raise(ref libvlc_exception_t);
        return _states[state];
      }
    }
    #endregion

    /// <summary>
    /// Called on a libvlc thread, which must not call libvlc back: OnEndOfStream is raised on a
    /// thread of the pool, so its handlers may call the player (and Invoke onto the UI thread).
    /// </summary>
    private void OnEndReached(IntPtr p_event, IntPtr p_user_data)
    {
      ThreadPool.QueueUserWorkItem(new WaitCallback(RaiseEndOfStream));
    }

    private void RaiseEndOfStream(object state)
    {
      if (OnEndOfStream != null)
        OnEndOfStream();
    }

    /// <summary>
    /// Errors are thrown, so the caller does not go on after a failed call.
    /// </summary>
    private static void Raise(ref libvlc_exception_t ex)
    {
      if (LibVlc.libvlc_exception_raised(ref ex) != 0)
      {
        throw new Exception(LibVlc.libvlc_exception_get_message(ref ex));
      }
    }


  }
}

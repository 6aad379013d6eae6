using System;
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

        // The plugin path is fixed, so playback depends on VLC being installed at that folder.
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

      _player = LibVlc.libvlc_media_player_new_from_media(_media, ref libvlc_exception_t);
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
      long len = LibVlc.libvlc_media_player_get_time(_player, ref libvlc_exception_t);
      Raise(ref libvlc_exception_t);
      return (int)len;
    }

    public void SetTime(int time)
    {
      throw new NotImplementedException("SetTime(int) non implementata in VLCPlayerWrapper");
    }

    public int GetVolume()
    {
      throw new NotImplementedException("int GetVolume() non implementata in VLCPlayerWrapper");
    }

    public void SetVolume(int vol)
    {
      throw new NotImplementedException("SetVolume(int) non implementata in VLCPlayerWrapper");
    }

    public Image GetFrame()
    {
      throw new NotImplementedException("GetFrame non implementata in VLCPlayerWrapper");
    }

    public MediaPlayerState State
    {
      get { throw new NotImplementedException("State non implementata in VLCPlayerWrapper"); }
    }
    #endregion

    /// <summary>
    /// Errors are shown in a message box rather than thrown, so the caller continues after a failed
    /// call.
    /// </summary>
    private static void Raise(ref libvlc_exception_t ex)
    {
      if (LibVlc.libvlc_exception_raised(ref ex) != 0)
      {
        MessageBox.Show(LibVlc.libvlc_exception_get_message(ref ex));
      }
    }


  }
}

// Replacement for the libvlc 0.9 binding that VLCPlayerWrapper was written against: the 0.9 calls it
// makes, handed on by P/Invoke to Debian's libvlc 3 (libvlc.so.5, plugins from vlc-plugin-base and,
// for the video in a window, vlc-plugin-video-output). Dropped or mapped:
// - libvlc 3 has no exception argument: libvlc_exception_t is kept here, filled from libvlc_errmsg()
//   when a libvlc 3 call reports a failure (NULL or -1).
// - libvlc_new: libvlc 3 has no --plugin-path (it warns and ignores it; its plugins are found where
//   Debian installs them), and --vout-filter became --video-filter: passed as such.
// - libvlc_media_new: libvlc_media_new_path for a local path, libvlc_media_new_location for a URL.
// - libvlc_media_player_set_hwnd: libvlc 3 uses a HWND on Windows only; here the handle is an X11
//   window (a Mono control's Handle), given to libvlc_media_player_set_xwindow.
// - libvlc_audio_get/set_volume take the player (in 0.9 they took the instance).
// - libvlc_video_take_snapshot: of the first video output, as PNG; libvlc_media_player_get_state and
//   libvlc_event_attach use libvlc 3's state and event numbers.
using System;
using System.Runtime.InteropServices;

namespace AVIndexer
{
  public struct libvlc_exception_t
  {
    public int b_raised;
    public int i_code;
    public string psz_message;
  }

  static class LibVlc
  {
    const string Lib = "libvlc.so.5";

    public const int libvlc_MediaPlayerEndReached = 265;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void libvlc_callback_t(IntPtr p_event, IntPtr p_user_data);

    public static void libvlc_exception_init(ref libvlc_exception_t ex)
    {
      ex = new libvlc_exception_t();
    }

    public static int libvlc_exception_raised(ref libvlc_exception_t ex)
    {
      return ex.b_raised;
    }

    public static string libvlc_exception_get_message(ref libvlc_exception_t ex)
    {
      return ex.psz_message;
    }

    public static IntPtr libvlc_new(int argc, string[] argv, ref libvlc_exception_t ex)
    {
      string[] args = new string[argc];
      for (int i = 0; i < argc; i++)
        args[i] = argv[i].Replace("--vout-filter=", "--video-filter=");
      return Check(native_new(argc, args), "libvlc_new", ref ex);
    }

    public static IntPtr libvlc_media_new(IntPtr instance, string mrl, ref libvlc_exception_t ex)
    {
      IntPtr media = mrl.Contains("://") ? libvlc_media_new_location(instance, mrl) : libvlc_media_new_path(instance, mrl);
      return Check(media, "libvlc_media_new", ref ex);
    }

    public static IntPtr libvlc_media_player_new_from_media(IntPtr media, ref libvlc_exception_t ex)
    {
      return Check(native_media_player_new_from_media(media), "libvlc_media_player_new_from_media", ref ex);
    }

    public static void libvlc_media_player_set_hwnd(IntPtr player, IntPtr drawable, ref libvlc_exception_t ex)
    {
      libvlc_media_player_set_xwindow(player, (uint)drawable.ToInt64());
    }

    public static void libvlc_media_player_play(IntPtr player, ref libvlc_exception_t ex)
    {
      Check(native_media_player_play(player), "libvlc_media_player_play", ref ex);
    }

    public static void libvlc_media_player_stop(IntPtr player, ref libvlc_exception_t ex)
    {
      native_media_player_stop(player);
    }

    public static void libvlc_media_player_pause(IntPtr player, ref libvlc_exception_t ex)
    {
      native_media_player_pause(player);
    }

    public static long libvlc_media_player_get_length(IntPtr player, ref libvlc_exception_t ex)
    {
      return native_media_player_get_length(player);
    }

    public static long libvlc_media_player_get_time(IntPtr player, ref libvlc_exception_t ex)
    {
      return native_media_player_get_time(player);
    }

    public static void libvlc_media_player_set_time(IntPtr player, long time, ref libvlc_exception_t ex)
    {
      native_media_player_set_time(player, time);
    }

    public static int libvlc_media_player_get_state(IntPtr player, ref libvlc_exception_t ex)
    {
      return native_media_player_get_state(player);
    }

    public static int libvlc_audio_get_volume(IntPtr player, ref libvlc_exception_t ex)
    {
      return Check(native_audio_get_volume(player), "libvlc_audio_get_volume", ref ex);
    }

    public static void libvlc_audio_set_volume(IntPtr player, int volume, ref libvlc_exception_t ex)
    {
      Check(native_audio_set_volume(player, volume), "libvlc_audio_set_volume", ref ex);
    }

    public static void libvlc_video_take_snapshot(IntPtr player, string filePath, uint width, uint height, ref libvlc_exception_t ex)
    {
      Check(native_video_take_snapshot(player, 0, filePath, width, height), "libvlc_video_take_snapshot", ref ex);
    }

    public static IntPtr libvlc_media_player_event_manager(IntPtr player, ref libvlc_exception_t ex)
    {
      return native_media_player_event_manager(player);
    }

    /// <summary>
    /// The callback runs on a libvlc thread, which must not call libvlc back; the caller keeps the
    /// delegate alive as long as the player.
    /// </summary>
    public static void libvlc_event_attach(IntPtr eventManager, int eventType, libvlc_callback_t callback, IntPtr userData, ref libvlc_exception_t ex)
    {
      Check(native_event_attach(eventManager, eventType, callback, userData), "libvlc_event_attach", ref ex);
    }

    [DllImport(Lib)] public static extern void libvlc_release(IntPtr instance);
    [DllImport(Lib)] public static extern void libvlc_media_release(IntPtr media);
    [DllImport(Lib)] public static extern void libvlc_media_player_release(IntPtr player);

    static IntPtr Check(IntPtr result, string call, ref libvlc_exception_t ex)
    {
      if (result == IntPtr.Zero)
        Fail(call, ref ex);
      return result;
    }

    static int Check(int result, string call, ref libvlc_exception_t ex)
    {
      if (result == -1)
        Fail(call, ref ex);
      return result;
    }

    static void Fail(string call, ref libvlc_exception_t ex)
    {
      string message = Marshal.PtrToStringAnsi(libvlc_errmsg());
      ex.b_raised = 1;
      ex.psz_message = string.IsNullOrEmpty(message) ? call + ": errore di libvlc" : message;
    }

    [DllImport(Lib)] static extern IntPtr libvlc_errmsg();
    [DllImport(Lib, EntryPoint = "libvlc_new")] static extern IntPtr native_new(int argc, string[] argv);
    [DllImport(Lib)] static extern IntPtr libvlc_media_new_path(IntPtr instance, string path);
    [DllImport(Lib)] static extern IntPtr libvlc_media_new_location(IntPtr instance, string mrl);
    [DllImport(Lib, EntryPoint = "libvlc_media_player_new_from_media")] static extern IntPtr native_media_player_new_from_media(IntPtr media);
    [DllImport(Lib)] static extern void libvlc_media_player_set_xwindow(IntPtr player, uint drawable);
    [DllImport(Lib, EntryPoint = "libvlc_media_player_play")] static extern int native_media_player_play(IntPtr player);
    [DllImport(Lib, EntryPoint = "libvlc_media_player_stop")] static extern void native_media_player_stop(IntPtr player);
    [DllImport(Lib, EntryPoint = "libvlc_media_player_pause")] static extern void native_media_player_pause(IntPtr player);
    [DllImport(Lib, EntryPoint = "libvlc_media_player_get_length")] static extern long native_media_player_get_length(IntPtr player);
    [DllImport(Lib, EntryPoint = "libvlc_media_player_get_time")] static extern long native_media_player_get_time(IntPtr player);
    [DllImport(Lib, EntryPoint = "libvlc_media_player_set_time")] static extern void native_media_player_set_time(IntPtr player, long time);
    [DllImport(Lib, EntryPoint = "libvlc_media_player_get_state")] static extern int native_media_player_get_state(IntPtr player);
    [DllImport(Lib, EntryPoint = "libvlc_audio_get_volume")] static extern int native_audio_get_volume(IntPtr player);
    [DllImport(Lib, EntryPoint = "libvlc_audio_set_volume")] static extern int native_audio_set_volume(IntPtr player, int volume);
    [DllImport(Lib, EntryPoint = "libvlc_video_take_snapshot")] static extern int native_video_take_snapshot(IntPtr player, uint num, string filePath, uint width, uint height);
    [DllImport(Lib, EntryPoint = "libvlc_media_player_event_manager")] static extern IntPtr native_media_player_event_manager(IntPtr player);
    [DllImport(Lib, EntryPoint = "libvlc_event_attach")] static extern int native_event_attach(IntPtr eventManager, int eventType, libvlc_callback_t callback, IntPtr userData);
  }
}

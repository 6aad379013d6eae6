/*
 * Exercises three IMediaPlayer implementations. MPlayerMediaPlayer and VLCPlayerWrapper each run
 * PlayInAPanel on an AVI that WriteAvi generates, checking play, pause, seek, frame capture and
 * end of stream. The MPlayer test then loads HTTP media from a local HttpListener whose replies it
 * holds back, to observe caching, failure and release. YouTubeMediaPlayer is checked against the
 * fields its Flash control keeps, and WaitFor and Pump poll while keeping window messages flowing.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AVIndexer;
using AxShockwaveFlashObjects;
using Xunit;

namespace AVIndexer.Tests
{
    public class PlayerTests : TestHelpers
    {
        /// <summary>
        /// Then, with no frame shown, the one saved is not given again. Remote media not cached
        /// yet: Caching while it downloads; a failed download is an error and leaves nothing that
        /// the next Load takes for the media; one still running when the player is released loads
        /// nothing. mplayer's shots and the cache are kept in a folder of the test's.
        /// </summary>
        [Fact]
        public void MPlayerMediaPlayerPlaysInAPanel()
        {
            // The previous value is kept so that finally can restore it.
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TempFolder());
            HttpListener server = new HttpListener();
            ManualResetEvent answer = new ManualResetEvent(false);
            try
            {
                PlayInAPanel(new MPlayerMediaPlayer("/usr/bin/mplayer"));

                // Each request is held until answer is set, so the test can see the player in
                // Caching before any reply arrives. Paths ending in "-x" get a 404.
                server.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", FreePort()));
                // A fresh Guid makes the media URL unique to this run.
                string media = server.Prefixes.First() + Guid.NewGuid().ToString("N");
                server.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // Once finally closes the listener, GetContext throws, and the empty
                            // catch lets this background thread end.
                            HttpListenerContext context = server.GetContext();
                            answer.WaitOne();
                            context.Response.StatusCode = context.Request.Url.AbsolutePath.EndsWith("-x") ? 404 : 200;
                            context.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
                MPlayerMediaPlayer player = new MPlayerMediaPlayer("/usr/bin/mplayer");
                using (Form form = new Form())
                {
                    form.Show();
                    player.Init(form);
                    // No frame has been shown yet, so GetFrame gives null.
                    Assert.Null(player.GetFrame());
                    // The same failing URL is loaded twice. On the second Load the player must
                    // again go to Caching and then Error.
                    for (int i = 0; i < 2; i++)
                    {
                        answer.Reset();
                        player.Load(new Uri(media + "-x"), "video/avi");
                        Assert.Equal(MediaPlayerState.Caching, player.State);
                        answer.Set();
                        Assert.True(WaitFor(() => player.State == MediaPlayerState.Error, 5000), "download fallito non segnalato");
                    }
                    answer.Reset();
                    player.Load(new Uri(media), "video/avi");
                    // The player is released while the reply is held back. Once the reply comes,
                    // it must end in Error and not load the media.
                    player.Release();
                    answer.Set();
                    Assert.True(WaitFor(() => player.State == MediaPlayerState.Error, 5000), "download non annullato");
                }
            }
            finally
            {
                // Setting answer frees a server thread that may still be waiting, before the
                // listener closes.
                answer.Set();
                server.Close();
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            }
        }

        /// <summary>
        /// Then a failed libvlc call (a frame asked before any is shown) is thrown to the caller.
        /// </summary>
        [Fact]
        public void VLCPlayerWrapperPlaysInAPanel()
        {
            PlayInAPanel(new VLCPlayerWrapper());
            VLCPlayerWrapper player = new VLCPlayerWrapper();
            using (Form form = new Form())
            {
                form.Show();
                player.Init(form);
                player.Load(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "h264-aac.mp4")), "video/mp4");
                // Any exception type from GetFrame passes, and a message box raised meanwhile is
                // answered OK.
                AnswerMessageBoxes(DialogResult.OK, () => Assert.ThrowsAny<Exception>(() => player.GetFrame()));
                player.Release();
            }
        }

        /// <summary>
        /// YouTubeMediaPlayer's calls reach the Flash control as the external API's requests that
        /// it reads (seen in what it keeps), and its answers are read back.
        /// </summary>
        [Fact]
        public void YouTubeMediaPlayerSendsItsCallsToTheFlashControlAndReadsTheAnswers()
        {
            AxShockwaveFlash flash = new AxShockwaveFlash();
            YouTubeMediaPlayer player = new YouTubeMediaPlayer();
            player.Init(flash);
            // The URL reaches the control's _url unchanged.
            player.Load(new Uri("http://www.youtube.com/v/abcdefghijk?hl=it&fs=1"), "application/x-shockwave-flash");
            Assert.Equal("http://www.youtube.com/v/abcdefghijk?hl=it&fs=1", TestHelpers.Field(flash, "_url"));
            Stopwatch played = (Stopwatch)TestHelpers.Field(flash, "_played");
            player.Play();
            Assert.True(played.IsRunning);
            player.Pause();
            Assert.False(played.IsRunning);
            // Milliseconds are sent as seconds: 5250 becomes 5.25 in _position and reads back as
            // 5250.
            player.SetTime(5250);
            Assert.Equal(5.25, TestHelpers.Field(flash, "_position"));
            Assert.Equal(5250, player.GetTime());
            player.SetVolume(40);
            Assert.Equal(40, TestHelpers.Field(flash, "_volume"));
            // Writing _volume straight into the control shows that GetVolume reads the control's
            // value and not one kept by the player.
            typeof(AxShockwaveFlash).GetField("_volume", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(flash, 73);
            Assert.Equal(73, player.GetVolume());
            player.Stop();
            Assert.Equal(0, player.GetTime());
        }

        /// <summary>
        /// Load, Play: the time advances; Pause holds it; SetTime moves it; GetFrame gives the
        /// frame; played on, the end of the stream is reported.
        /// </summary>
        private static void PlayInAPanel(IMediaPlayer player)
        {
            // Three seconds at 10 frames a second gives 30 frames of 160x120.
            string file = WriteAvi(3);
            bool ended = false;
            // The handler can run during the waits because WaitFor pumps messages.
            player.OnEndOfStream += delegate { ended = true; };
            using (Form form = new Form())
            {
                Panel panel = new Panel();
                panel.Dock = DockStyle.Fill;
                form.Controls.Add(panel);
                form.Show();
                player.Init(panel);
                try
                {
                    player.Load(new Uri(file), "video/avi");
                    player.Play();
                    Assert.True(WaitFor(() => Time(player) > 300, 5000), "il tempo non avanza");
                    player.Pause();
                    // The wait after Pause lets the last time reports settle before the held value
                    // is taken.
                    Pump(300);
                    int held = Time(player);
                    Pump(500);
                    Assert.Equal(held, Time(player));
                    player.SetTime(2000);
                    // A seek counts as done when the time is within 150 ms of 2000.
                    Assert.True(WaitFor(() => Math.Abs(Time(player) - 2000) <= 150, 3000), "SetTime non sposta il tempo");
                    using (Image frame = player.GetFrame())
                    {
                        Assert.NotNull(frame);
                        // The frame has the AVI's own size, 160x120.
                        Assert.Equal(new Size(160, 120), frame.Size);
                    }
                    player.Play();
                    Assert.True(WaitFor(() => ended, 10000), "fine del media non segnalata");
                }
                finally
                {
                    // The player is released and the file deleted even when an assertion fails.
                    player.Release();
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// The time after a question and an answer: MPlayerMediaPlayer.GetTime gives the answer to
        /// the question before.
        /// </summary>
        private static int Time(IMediaPlayer player)
        {
            // The first call asks the question, the pump lets the answer arrive, and the second
            // call returns it.
            player.GetTime();
            Pump(200);
            return player.GetTime();
        }

        /// <summary>
        /// Polls the condition about every 50 ms while pumping. It returns true as soon as the
        /// condition holds, and false if the deadline passes first.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Pump(50);
            }
            return true;
        }

        /// <summary>
        /// Keeps the message loop running for the given time so that UI-thread events are
        /// delivered, sleeping 10 ms between rounds.
        /// </summary>
        private static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Writes an uncompressed AVI (24-bit RGB, 160x120, 10 frames a second): a bar that moves down
        /// over a colour that changes, so each frame differs.
        /// </summary>
        private static string WriteAvi(double seconds)
        {
            // With 3 bytes per pixel, frameSize is 160 * 120 * 3 = 57600 bytes.
            const int width = 160, height = 120, fps = 10, frameSize = width * height * 3;
            int frames = (int)(seconds * fps);
            string fileName = Path.Combine(Path.GetTempPath(), "avindexer-test-" + Guid.NewGuid().ToString("N") + ".avi");
            using (BinaryWriter w = new BinaryWriter(File.Create(fileName)))
            {
                // For 3 seconds there are 30 frames. movi holds its 4-byte tag plus 30 chunks of
                // an 8-byte header and 57600 bytes, 1728244 bytes in all.
                int moviSize = 4 + frames * (8 + frameSize);
                // hdrl counts the "hdrl" tag (4), the avih chunk (8 + 56) and the strl list (8 + 4
                // + strh 8 + 56 + strf 8 + 40), 192 bytes in all.
                int hdrlSize = 4 + (8 + 56) + (8 + 4 + (8 + 56) + (8 + 40));
                // The RIFF size covers the "AVI " tag, each list with its 8-byte header, and the
                // idx1 chunk with its 16 bytes per frame.
                Chunk(w, "RIFF", 4 + (8 + hdrlSize) + (8 + moviSize) + (8 + 16 * frames)); Tag(w, "AVI ");
                Chunk(w, "LIST", hdrlSize); Tag(w, "hdrl");
                Chunk(w, "avih", 56);
                // Fourteen ints, the 56 bytes announced for avih.
                Ints(w, 1000000 / fps, frameSize * fps, 0, 0x10, frames, 0, 1, frameSize, width, height, 0, 0, 0, 0);
                Chunk(w, "LIST", 4 + (8 + 56) + (8 + 40)); Tag(w, "strl");
                Chunk(w, "strh", 56); Tag(w, "vids"); Tag(w, "DIB ");
                // Two tags, ten ints and the four shorts after them make strh's 56 bytes.
                Ints(w, 0, 0, 0, 1, fps, 0, frames, frameSize, -1, 0);
                w.Write((short)0); w.Write((short)0); w.Write((short)width); w.Write((short)height);
                Chunk(w, "strf", 40);
                // Three ints, two shorts and six ints make strf's 40 bytes. The positive height
                // means the rows are stored bottom-up.
                Ints(w, 40, width, height);
                w.Write((short)1); w.Write((short)24);
                Ints(w, 0, frameSize, 0, 0, 0, 0);
                Chunk(w, "LIST", moviSize); Tag(w, "movi");
                byte[] frame = new byte[frameSize];
                for (int f = 0; f < frames; f++)
                {
                    for (int y = 0; y < height; y++)
                        for (int x = 0; x < width; x++)
                        {
                            // height - 1 - y turns the bottom-up buffer row into a row counted
                            // from the top. The 15-row bar centres on row f * 120 / 30 = 4f, so it
                            // moves down 4 rows per frame.
                            bool bar = Math.Abs((height - 1 - y) - f * height / frames) < 8;
                            int i = (y * width + x) * 3;
                            // Bytes go blue, green, red. Blue ramps with x up to 159, green rises
                            // and red falls with the frame number, and the bar is white.
                            frame[i] = (byte)(bar ? 255 : x);
                            frame[i + 1] = (byte)(bar ? 255 : f * 255 / frames);
                            frame[i + 2] = (byte)(bar ? 255 : 255 - f * 255 / frames);
                        }
                    Chunk(w, "00db", frameSize); w.Write(frame);
                }
                Chunk(w, "idx1", 16 * frames);
                for (int f = 0; f < frames; f++)
                {
                    // Each index entry is a tag plus three ints, 16 bytes. Its offset counts from
                    // the "movi" tag, so frame 0 sits at 4 and frame 1 at 4 + 57608.
                    Tag(w, "00db"); Ints(w, 0x10, 4 + f * (8 + frameSize), frameSize);
                }
            }
            return fileName;
        }

        /// <summary>
        /// A chunk header is the four-byte id followed by the size, which BinaryWriter writes as a
        /// little-endian int.
        /// </summary>
        private static void Chunk(BinaryWriter w, string id, int size)
        {
            Tag(w, id);
            w.Write(size);
        }

        private static void Tag(BinaryWriter w, string id)
        {
            // Writes the id as ASCII bytes. Every id here has four characters, as the chunk sizes
            // assume.
            w.Write(Encoding.ASCII.GetBytes(id));
        }

        /// <summary>
        /// Writes each value as a 4-byte little-endian int.
        /// </summary>
        private static void Ints(BinaryWriter w, params int[] values)
        {
            foreach (int v in values)
                w.Write(v);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AVIndexer;
using AVIndexer.Mpeg7;
using Xunit;

namespace AVIndexer.Tests
{
    public class AnnotationTests
    {
        private const string MediaInfoPath = "/usr/bin/mediainfo";

        /// <summary>
        /// One second of 8 kHz 16-bit mono silence as a PCM WAV file.
        /// </summary>
        private static byte[] Wav()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            int data = 16000;
            w.Write("RIFF".ToCharArray()); w.Write(36 + data); w.Write("WAVE".ToCharArray());
            w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
            w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(data); w.Write(new byte[data]);
            return stream.ToArray();
        }

        private static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void Mpeg7DurationsAndTimePoints()
        {
            Assert.Equal(new[] { 3723000.0, 192500, 93600000, 10000, 0, -60000 },
                new[] { "PT1H2M3S", "PT0H3M12S500N1000F", "P1DT2H", "PT10S", "PT0S", "-PT1M" }
                    .Select(d => Mpeg7Type.TimeSpan(d).TotalMilliseconds));
            Assert.Throws<FormatException>(() => Mpeg7Type.TimeSpan("1H"));
            Assert.Equal(65500, Mpeg7Type.TimeSpanOfTimePoint("T00:01:05:50F100").TotalMilliseconds);
            TimeSpan ts = new TimeSpan(0, 26, 3, 4, 5);
            Assert.Equal(ts, Mpeg7Type.TimeSpan(Mpeg7Type.MediaDuration(ts)));
            Assert.Equal(ts, Mpeg7Type.TimeSpanOfTimePoint(Mpeg7Type.MediaTimePoint(ts)));
        }

        [Fact]
        public void MediaInfoReadsAFileAndAnHttpDownload()
        {
            byte[] wav = Wav();
            string fileName = Path.Combine(TempFolder(), "a.wav");
            File.WriteAllBytes(fileName, wav);
            MediaInfo local = new MediaInfo(MediaInfoPath, new Uri(fileName));
            Assert.Equal(new[] { "1000", "audio/vnd.wave" },
                new[] { local.GetProperty("General", "Duration", null), local.GetProperty("General", "InternetMediaType", null) });

            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", port));
            server.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = server.GetContext();
                        context.Response.ContentLength64 = wav.Length;
                        try { context.Response.OutputStream.Write(wav, 0, wav.Length); context.Response.Close(); }
                        catch (Exception) { }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                MediaInfo remote = new MediaInfo(MediaInfoPath, new Uri(String.Format("http://127.0.0.1:{0}/a.wav", port)));
                Assert.Equal(new[] { "1000", "audio/vnd.wave" },
                    new[] { remote.GetProperty("General", "Duration", null), remote.GetProperty("General", "InternetMediaType", null) });
            }
            finally
            {
                server.Close();
            }
        }

        [Fact]
        public void GetMimeTypeMapsContentAndFileFormat()
        {
            MediaInfo mediaInfo = new MediaInfo();
            Func<string, string, string> mimeType = (content, fileFormat) => mediaInfo.GetMimeType(new Mpeg7Type.MediaFormatType
            {
                Content = new Mpeg7Type.ControlledTermUseType("urn:content", content),
                FileFormat = new Mpeg7Type.ControlledTermUseType("urn:format", fileFormat)
            });
            Assert.Equal(
                new[] { "video/avi", "video/mpeg", "application/octect-stream", "audio/mpeg", "audio/vnd.wave", "application/octect-stream", "application/octect-stream" },
                new[] { mimeType("audiovisual", "AVI"), mimeType("AudioVisual", "video/mpg"), mimeType("audiovisual", "video/mp4"),
                    mimeType("audio", "MP3"), mimeType("audio", "audio/vnd.wave"), mimeType("audio", "audio/ogg"), mimeType("visual", "avi") });
        }
    }
}

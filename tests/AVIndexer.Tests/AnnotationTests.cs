/*
 * Tests for the annotation code: the segment dialog, a save-and-load round trip of annotations and
 * creation data through MPEG-7, duration parsing, reading media properties with mediainfo, and
 * mapping format terms to MIME types. The round trip stores a WAV built in memory in a fresh
 * file-system repository and reloads it through a second content object. The mediainfo test serves
 * an MP4 over a local HTTP listener and then swaps in a shell script whose output cannot be read.
 * TempFolder, Field and FreePort come from TestHelpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using AVIndexer;
using AVIndexer.Annotation;
using AVIndexer.DL;
using AVIndexer.Mpeg7;
using Xunit;

namespace AVIndexer.Tests
{
    public class AnnotationTests : TestHelpers
    {
        private const string MediaInfoPath = "/usr/bin/mediainfo";

        /// <summary>
        /// One second of 8 kHz 16-bit mono silence as a PCM WAV file.
        /// </summary>
        private static byte[] Wav()
        {
            // The header fields are written in order with BinaryWriter, which writes each int and
            // short little-endian, as RIFF needs.
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            // 16000 bytes of samples, which at 8000 samples a second and 2 bytes a sample make one
            // second.
            int data = 16000;
            // The RIFF size counts everything after itself: "WAVE" (4) plus the fmt chunk (8 + 16)
            // plus the data header (8) is 36, plus the data, so 16036.
            w.Write("RIFF".ToCharArray()); w.Write(36 + data); w.Write("WAVE".ToCharArray());
            // fmt chunk of 16 bytes, format 1 (PCM), 1 channel.
            w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
            // Sample rate 8000, byte rate 8000 × 1 × 2 = 16000, block align 2, 16 bits a sample.
            w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(data); w.Write(new byte[data]);
            return stream.ToArray();
        }

        [Fact]
        public void CreateSegmentDialogValuesGiveConsecutiveSegments()
        {
            CreateSegmentDialog dlg = new CreateSegmentDialog();
            dlg.Count = 3;
            dlg.StartTime = new TimeSpan(0, 1, 5);
            dlg.Duration = TimeSpan.FromSeconds(10);
            // Clicking Ok once the dialog is shown makes ShowDialog return OK without anyone at
            // the screen.
            dlg.Shown += delegate { dlg.Controls.OfType<Button>().Single(b => b.Text == "Ok").PerformClick(); };
            Assert.Equal(DialogResult.OK, dlg.ShowDialog());
            // An end lowered before the start goes back to the start, with a zero duration.
            ((NumericUpDown)Field(dlg, "nudEndMM")).Value = 0;
            Assert.Equal(new[] { 0m, 1m, 5m, 0m }, new[] { "nudEndHH", "nudEndMM", "nudEndSS", "nudSS" }.Select(n => ((NumericUpDown)Field(dlg, n)).Value));

            // A media item with no library, made only to receive the segments.
            FedoraAVMedia media = new FedoraAVMedia(null, "VIDEO", "file:///tmp/VIDEO", new MediaInfo());
            AnnotationForm.CreateSegments(media, dlg.Count, dlg.StartTime, dlg.Duration);

            // The start 0:01:05 is 65 s, and each of the three 10 s segments starts where the last
            // one ended.
            Assert.Equal(new[] { "65-75", "75-85", "85-95" },
                media.GetSegmentList().Select(s => s.StartTime.TotalSeconds + "-" + s.EndTime.TotalSeconds));
            // Each created segment must get its own Id.
            Assert.Equal(3, media.GetSegmentList().Select(s => s.Id).Distinct().Count());
        }

        [Fact]
        public void AnnotationsAndCreationRoundTripThroughMpeg7()
        {
            DigitalLibraryManager manager = new DigitalLibraryManager();
            // A new temporary folder for each run, so nothing is left from another test.
            manager.OpenFileSystemRepository(new Uri(TempFolder()));
            DigitalObject created = manager.DigitalLibrary.Create("test:1", "Intervista");
            // The one-second WAV goes into the object's folder as the stream named VIDEO.
            File.WriteAllBytes(Path.Combine(created.Uri.LocalPath, "VIDEO"), Wav());
            DigitalObject digitalObject = manager.DigitalLibrary.Get("test:1");
            IDigitalLibrary library = AnnotationForm.OpenLibrary(new DigitalLibraryManager(), digitalObject);

            // The real mediainfo reads the WAV, which is what the reload below is checked against.
            FedoraAVContent content = new FedoraAVContent(library, digitalObject, MediaInfoPath);
            content.Load();
            IAVMedia media = content.GetMediaList().Single();
            // Two 500 ms segments from zero: 0–0.5 s and 0.5–1 s.
            List<IAVSegment> segments = AnnotationForm.CreateSegments(media, 2, TimeSpan.Zero, TimeSpan.FromMilliseconds(500));
            AVTextAnnotation text = segments[1].CreateTextAnnotation(null);
            AVKeywordAnnotation keyword = text.CreateKeywordAnnotation("it");
            keyword.PutKeyword(new AVKeyword("http://example.org/c/1", "pace", "it"));
            text.PutAnnotation(keyword);
            // Segment 1 gets two text annotations in turn, the keyword one first; the check
            // reading index 1 relies on this order.
            segments[1].PutTextAnnotation(text);
            text = segments[1].CreateTextAnnotation(null);
            text.PutAnnotation(text.CreateFreeTextAnnotation("Parla della guerra", "it"));
            segments[1].PutTextAnnotation(text);
            content.Creation.Title.Add(new LangText("it", "Intervista"));
            content.Creation.Title.Add(new LangText("en", "Interview"));
            content.Creation.Creator.Add(new Creator(Role.Interviewer, new Person("Rossi", "Anna")));
            content.Creation.Creator.Add(new Creator(Role.Producer, new Organization("Archivio")));
            content.Creation.CreationCoordinates.Location.Name = "Roma";
            content.Creation.CreationCoordinates.Location.PostalAddress.AddressLine1 = "Via Roma 1";
            content.Creation.CreationCoordinates.Date = "2020-05-01";
            content.Creation.CreationCoordinates.PostalAddress = new PostalAddress();
            content.Creation.CreationCoordinates.PostalAddress.AddressLine1 = "Via Po 2";
            content.Creation.CreationCoordinates.Phone = "06 1234567";
            content.Creation.CreationCoordinates.Email = "archivio@example.org";
            content.Save();
            // Deleting segment 0 after one save, then saving again, checks that a removal also
            // reaches the stored description.
            media.DeleteSegment(segments[0].Id);
            content.Save();

            // With a mediainfo path that does not exist, the asserts below check what Load reads
            // back from the saved description.
            FedoraAVContent loaded = new FedoraAVContent(library, digitalObject, "/nonexistent/mediainfo");
            loaded.Load();
            IAVMedia m = loaded.GetMediaList().Single();
            Assert.Equal(new object[] { "VIDEO", TimeSpan.FromSeconds(1), "audio/vnd.wave" },
                new object[] { m.Id, m.EndTime, ((IDataStream)m).MimeType });
            IAVSegment segment = m.GetSegmentList().Single();
            // Only the second segment is left, still at 0.5–1 s, with its original Id.
            Assert.Equal(new object[] { segments[1].Id, TimeSpan.FromMilliseconds(500), TimeSpan.FromSeconds(1) },
                new object[] { segment.Id, segment.StartTime, segment.EndTime });
            Assert.Equal("pace", segment.FindKeywordAnnotation("pace").GetKeywordList().Single().Keyword);
            Assert.Equal("Parla della guerra", ((AVFreeTextAnnotation)segment.GetTextAnnotationList()[1].GetAnnotationList().Single()).Text);
            Creation creation = loaded.Creation;
            Assert.Equal(new[] { "(it) Intervista", "(en) Interview" }, creation.Title.Cast<LangText>().Select(t => "(" + t.Lang + ") " + t.Text));
            Assert.Equal(new[] { "Rossi, Anna Interviewer", "Archivio Producer" },
                creation.Creator.Cast<Creator>().Select(c => c.Agent + " " + c.Role));
            Assert.Equal("Via Roma 1 Roma (IT), 2020-05-01",
                creation.CreationCoordinates.Location.PostalAddress + " " + creation.CreationCoordinates);
            Assert.Equal(new[] { "Via Po 2", "06 1234567", "archivio@example.org" },
                new[] { creation.CreationCoordinates.PostalAddress.ToString(), creation.CreationCoordinates.Phone, creation.CreationCoordinates.Email });
        }

        /// <summary>
        /// What the round trip does not cover: a duration with no fraction of a second, and one
        /// that is not MPEG-7.
        /// </summary>
        [Fact]
        public void Mpeg7DurationsWithoutFractionOrMalformed()
        {
            // 1 h 2 min 3 s is 3600 + 120 + 3 = 3723 s, so 3723000 ms.
            Assert.Equal(3723000, Mpeg7Type.TimeSpan("PT1H2M3S").TotalMilliseconds);
            // Without the leading "PT" the text is not a duration and must be refused.
            Assert.Throws<FormatException>(() => Mpeg7Type.TimeSpan("1H"));
        }

        [Fact]
        public void MediaInfoReadsAFileAndAnHttpDownload()
        {
            // H.264 and AAC, its index (moov) at the end: mediainfo repeats some AAC tags.
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "h264-aac.mp4");
            // The same bytes are served over HTTP below, so both readings must agree.
            byte[] mp4 = File.ReadAllBytes(fileName);
            MediaInfo local = new MediaInfo(MediaInfoPath, new Uri(fileName));
            Assert.Equal(new[] { "2000", "video/mp4" },
                new[] { local.GetProperty("General", "Duration", null), local.GetProperty("General", "InternetMediaType", null) });

            // A free port from TestHelpers, so the listener does not collide with one already in
            // use.
            int port = FreePort();
            HttpListener server = new HttpListener();
            server.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", port));
            server.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // GetContext throws once server.Close runs, and the outer catch then ends
                        // the thread.
                        HttpListenerContext context = server.GetContext();
                        context.Response.ContentLength64 = mp4.Length;
                        // A client that drops the connection only loses its own response; the loop
                        // keeps serving.
                        try { context.Response.OutputStream.Write(mp4, 0, mp4.Length); context.Response.Close(); }
                        catch (Exception) { }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                MediaInfo remote = new MediaInfo(MediaInfoPath, new Uri(String.Format("http://127.0.0.1:{0}/a.mp4", port)));
                Assert.Equal(new[] { "2000", "video/mp4" },
                    new[] { remote.GetProperty("General", "Duration", null), remote.GetProperty("General", "InternetMediaType", null) });

                // Output that cannot be read (a group named twice): the download's error is thrown,
                // as a file's is.
                string tool = Path.Combine(TempFolder(), "mediainfo");
                // A fake mediainfo that prints the General group twice.
                File.WriteAllText(tool, "#!/bin/sh\necho General\necho General\n");
                Process.Start("chmod", "+x " + tool).WaitForExit();
                // The parse error of the downloaded file's output surfaces as ArgumentException.
                Assert.Throws<ArgumentException>(() => new MediaInfo(tool, new Uri(String.Format("http://127.0.0.1:{0}/a.mp4", port))));
            }
            finally
            {
                // Closing the listener stops the serving thread even when an assert fails.
                server.Close();
            }
        }

        [Fact]
        public void GetMimeTypeMapsContentAndFileFormat()
        {
            MediaInfo mediaInfo = new MediaInfo();
            // The first argument of each term is its href and the second its name; only the names
            // vary here.
            Func<string, string, string> mimeType = (content, fileFormat) => mediaInfo.GetMimeType(new Mpeg7Type.MediaFormatType
            {
                Content = new Mpeg7Type.ControlledTermUseType("urn:content", content),
                FileFormat = new Mpeg7Type.ControlledTermUseType("urn:format", fileFormat)
            });
            // Upper or lower case in the content term gives the same result, as "AudioVisual"
            // shows, while formats such as video/mp4, audio/ogg, or AVI with visual content fall
            // back to application/octet-stream.
            Assert.Equal(
                new[] { "video/avi", "video/mpeg", "application/octet-stream", "audio/mpeg", "audio/vnd.wave", "application/octet-stream", "application/octet-stream" },
                new[] { mimeType("audiovisual", "AVI"), mimeType("AudioVisual", "video/mpg"), mimeType("audiovisual", "video/mp4"),
                    mimeType("audio", "MP3"), mimeType("audio", "audio/vnd.wave"), mimeType("audio", "audio/ogg"), mimeType("visual", "avi") });
            // A file format with no href, as MPEG-7 allows.
            Assert.Equal("application/octet-stream", mediaInfo.GetMimeType(new Mpeg7Type.MediaFormatType
            {
                Content = new Mpeg7Type.ControlledTermUseType("urn:content", "audio"),
                FileFormat = new Mpeg7Type.ControlledTermUseType(null, "audio/ogg")
            }));
        }
    }
}

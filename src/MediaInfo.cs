/*
 * Gathers media properties into a two-level table of group name, tag and value, from one of three
 * sources: an external command-line tool run on a local file or on a downloaded temporary copy, a
 * YouTube feed entry, or an MPEG-7 media segment. For a remote URL the constructor starts a worker
 * thread that begins an asynchronous download and then blocks until the completion handler signals
 * it. While bytes arrive, the progress handler runs the tool on the partial file and cancels the
 * download once a General Format and Duration are known. The completion handler then parses the
 * file, deletes it and releases the constructor. Every method that touches the table or the flags
 * is synchronized on the instance, so parses, reads and writes never interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

namespace AVIndexer
{
    public class MediaInfo
    {
        /// <summary>
        /// Path of the external tool; only the URL constructor checks that it exists, and Version
        /// and ExecuteMediaInfo run it.
        /// </summary>
        private string _executablePath;
        /// <summary>
        /// Group name to tag-to-value table, with case-sensitive keys; each parse clears it and
        /// refills it, so only the latest run's fields remain.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _property = new Dictionary<string, Dictionary<string, string>>();
        private WebClient _webClient;
        /// <summary>
        /// The address actually downloaded, which for a YouTube page is the feed entry and not the
        /// page itself.
        /// </summary>
        private Uri _url;
        /// <summary>
        /// Temporary file written by the download, read by the tool or the feed parser, and deleted
        /// by the completion handler.
        /// </summary>
        private string _tmpFileName;
        /// <summary>
        /// Created only on the remote path; the completion handler sets it and the constructor
        /// waits on it.
        /// </summary>
        private AutoResetEvent _autoResetEvent;
        /// <summary>
        /// Set on early cancellation and on completion, and never cleared, so an instance handles
        /// one download.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// A parsing error caught in the completion handler, thrown again by the constructor on its
        /// own thread.
        /// </summary>
        private Exception _error;
        /// <summary>
        /// Chooses which parser the completion handler applies to the downloaded file.
        /// </summary>
        private bool _youtubeVideo;
        /// <summary>
        /// Keys are lowercase because GetMimeType lowercases the format name before looking it up.
        /// </summary>
        private Dictionary<string, string> _Mpeg7AudioVisualFileFormatNameToMimeType = new Dictionary<string, string>();
        private Dictionary<string, string> _Mpeg7AudioVisualFileFormatHrefToMimeType = new Dictionary<string, string>();
        private Dictionary<string, string> _Mpeg7AudioFileFormatNameToMimeType = new Dictionary<string, string>();
        private Dictionary<string, string> _Mpeg7AudioFileFormatHrefToMimeType = new Dictionary<string, string>();

        /// <summary>
        /// Every constructor calls this first, because GetMimeType, used by the segment
        /// constructor, depends on these tables. Several aliases map to one type, so "avi",
        /// "video/x-msvideo" and "video/vnd.avi" all give "video/avi"; "mpeg" gives "video/mpeg" in
        /// the audiovisual table but "audio/mpeg" in the audio table.
        /// </summary>
        private void Init()
        {
            _Mpeg7AudioVisualFileFormatNameToMimeType.Add("video/x-msvideo", "video/avi");
            _Mpeg7AudioVisualFileFormatNameToMimeType.Add("video/avi", "video/avi");
            _Mpeg7AudioVisualFileFormatNameToMimeType.Add("avi", "video/avi");
            _Mpeg7AudioVisualFileFormatNameToMimeType.Add("video/vnd.avi", "video/avi");
            _Mpeg7AudioVisualFileFormatNameToMimeType.Add("mpg", "video/mpeg");
            _Mpeg7AudioVisualFileFormatNameToMimeType.Add("video/mpg", "video/mpeg");
            _Mpeg7AudioVisualFileFormatNameToMimeType.Add("mpeg", "video/mpeg");
            _Mpeg7AudioVisualFileFormatNameToMimeType.Add("video/mpeg", "video/mpeg");
            _Mpeg7AudioVisualFileFormatNameToMimeType.Add("flv", "video/x-flv");
            _Mpeg7AudioVisualFileFormatNameToMimeType.Add("video/x-flv", "video/x-flv");

            _Mpeg7AudioFileFormatNameToMimeType.Add("mpeg", "audio/mpeg");
            _Mpeg7AudioFileFormatNameToMimeType.Add("audio/mpeg", "audio/mpeg");
            _Mpeg7AudioFileFormatNameToMimeType.Add("mp3", "audio/mpeg");
            _Mpeg7AudioFileFormatNameToMimeType.Add("audio/mp3", "audio/mpeg");
            _Mpeg7AudioFileFormatNameToMimeType.Add("wav", "audio/vnd.wave");
            _Mpeg7AudioFileFormatNameToMimeType.Add("audio/wav", "audio/vnd.wave");      
            _Mpeg7AudioFileFormatNameToMimeType.Add("audio/vnd.wave", "audio/vnd.wave");

        }
        /// <summary>
        /// Leaves the properties empty and no tool path set; only SetProperty, GetProperty and
        /// GetMimeType are of use here.
        /// </summary>
        public MediaInfo()
        {
            Init();
        }
        /// <summary>
        /// Stores the path without running the tool, so the properties stay empty until SetProperty
        /// adds some.
        /// </summary>
        public MediaInfo(string executablePath)
        {
            Init();
            _executablePath = executablePath;
        }
        /// <summary>
        /// If no file exists at the tool path, this returns quietly with an empty table. A file URL
        /// is parsed at once on the calling thread; any other URL is downloaded first.
        /// </summary>
        public MediaInfo(string executablePath, Uri url)
        {
            Init();
            _executablePath = executablePath;
            if (File.Exists(executablePath))
            {
                if (url.IsFile)
                {
                    ExecuteMediaInfo(url.LocalPath);
                }
                else
                {
                    // Created before the worker starts, so that the handlers, which may run before
                    // WaitOne, always have an event to set.
                    _autoResetEvent = new AutoResetEvent(false);

                    new System.Threading.Thread(() =>
                    {
                        _tmpFileName = System.IO.Path.GetTempFileName();
                        _webClient = new WebClient();
                        _webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadFileCompleted);
                        _webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChanged);

                        // Only this exact prefix is rewritten; other addresses, including https or
                        // short links, are downloaded as they are.
                        if (url.AbsoluteUri.StartsWith("http://www.youtube.com"))
                        {
                            string pattern = @"youtu(?:\.be|be\.com)/(?:(.*)v(/|=)|(.*/)?)([a-zA-Z0-9-_]+)";
                            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
                            Match match = regex.Match(url.AbsoluteUri);
                            if (match.Success)
                            {
                                string youtubeID = match.Groups[match.Groups.Count - 1].Value;
                                _url = new Uri(string.Format(@"http://gdata.youtube.com/feeds/api/videos/{0}", youtubeID));
                                _youtubeVideo = true;
                            }
                        }
                        else
                        {
                            _url = url;
                            _youtubeVideo = false;
                        }
                        // An exception thrown while starting the download is passed to the
                        // completion handler, so the temporary file is deleted and the event is
                        // set instead of the constructor waiting forever.
                        try
                        {
                            _webClient.DownloadFileAsync(_url, _tmpFileName);
                        }
                        catch (Exception ex)
                        {
                            DownloadFileCompleted(_webClient, new System.ComponentModel.AsyncCompletedEventArgs(ex, false, null));
                        }
                    }).Start();
                    // Released only by DownloadFileCompleted, which also runs after a failed or
                    // cancelled download, or one that could not start; what it could not read is
                    // thrown here, as it is for a file.
                    _autoResetEvent.WaitOne();
                    // Only a parsing error is kept here; a failed download leaves the table empty
                    // without throwing.
                    if (_error != null)
                        throw _error;
                }
            }
        }
        /// <summary>
        /// Runs the tool once per read and returns its whole standard output unparsed.
        /// </summary>
        public string Version
        {
            get
            {
                Process hijo = new Process();
                hijo.StartInfo.UseShellExecute = false;
                hijo.StartInfo.CreateNoWindow = true;
                hijo.StartInfo.ErrorDialog = false;
                hijo.StartInfo.FileName = _executablePath;
                hijo.StartInfo.Arguments = "--Version";
                hijo.StartInfo.RedirectStandardOutput = true;
                hijo.Start();
                StreamReader Salida = hijo.StandardOutput;
                string output = Salida.ReadToEnd();
                Salida.Close();
                hijo.Close();

                return output;
            }
        }
        /// <summary>
        /// Picks the table by the lowercased content name, looks up the lowercased format name and
        /// then the href as given, and falls back to "application/octet-stream". For example,
        /// content "Audio" with format "MP3" gives "audio/mpeg", while an unknown content kind
        /// always gives the fallback.
        /// </summary>
        public string GetMimeType(AVIndexer.Mpeg7.Mpeg7Type.MediaFormatType mediaFormat)
        {
            string content = mediaFormat.Content.Name.Text.ToLower();
            if (content == "audiovisual")
            {
                string fileFormat = mediaFormat.FileFormat.Name.Text.ToLower();
                if (_Mpeg7AudioVisualFileFormatNameToMimeType.ContainsKey(fileFormat))
                {
                    return _Mpeg7AudioVisualFileFormatNameToMimeType[fileFormat];
                }
                else
                {
                    string fileFormatHref = mediaFormat.FileFormat.href;
                    if (fileFormatHref != null && _Mpeg7AudioVisualFileFormatHrefToMimeType.ContainsKey(fileFormatHref))
                    {
                        return _Mpeg7AudioVisualFileFormatHrefToMimeType[fileFormatHref];
                    }
                }
            }
            else if (content == "audio")
            {
                string fileFormat = mediaFormat.FileFormat.Name.Text.ToLower();
                if (_Mpeg7AudioFileFormatNameToMimeType.ContainsKey(fileFormat))
                {
                    return _Mpeg7AudioFileFormatNameToMimeType[fileFormat];
                }
                else
                {
                    string fileFormatHref = mediaFormat.FileFormat.href;
                    if (fileFormatHref != null && _Mpeg7AudioFileFormatHrefToMimeType.ContainsKey(fileFormatHref))
                    {
                        return _Mpeg7AudioFileFormatHrefToMimeType[fileFormatHref];
                    }
                }
            }
            
            return "application/octet-stream";
        }

        /// <summary>
        /// Builds only a General group, with no tool run: Duration is the total milliseconds of the
        /// span converted by Mpeg7Type.TimeSpan, so a 192-second span is stored as "192000".
        /// InternetMediaType comes from the first media profile only.
        /// </summary>
        public MediaInfo(AVIndexer.Mpeg7.Mpeg7Type.MediaSegmentType media)
        {
            Init();
            _property.Clear();
            Dictionary<string, string> tmp;

            tmp = new Dictionary<string, string>();
            tmp.Add("Duration", AVIndexer.Mpeg7.Mpeg7Type.TimeSpan(media.MediaTime.MediaDuration).TotalMilliseconds.ToString());
            tmp.Add("InternetMediaType", this.GetMimeType(media.MediaInformation.MediaProfile[0].MediaFormat));

            _property.Add("General", tmp);
        }
        /// <summary>
        /// A cancelled download arrives here with no error as well, so the tool runs once more on
        /// the partial file. The temporary file is deleted whether or not parsing succeeded; a
        /// parsing error is kept for the constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            _cancelled = true;
            if (e.Error == null)
            {
                try
                {
                    if (_youtubeVideo)
                        this.ParseYoutubeServiceResponse(_tmpFileName);
                    else
                        this.ExecuteMediaInfo(_tmpFileName);
                }
                catch (Exception ex)
                {
                    _error = ex;
                }
            }

            // The file is deleted before the event is set, so it is already gone when the
            // constructor returns.
            System.IO.File.Delete(_tmpFileName);
            _autoResetEvent.Set();
        }
        /// <summary>
        /// Runs the tool on the partly downloaded file at each progress event. Once a General
        /// Format and Duration are found, the rest of the download is cancelled. The flag, set then and on
        /// completion, stops further runs from events already queued, which may come after the
        /// completion and its deletion of the file. A run that fails is left to the completion,
        /// which reads the file again.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (_cancelled)
                return;
            try
            {
                this.ExecuteMediaInfo(_tmpFileName);
            }
            catch (Exception)
            {
                return;
            }
            // ExecuteMediaInfo clears the table before each run, so these values come from the run
            // that just finished on the partial file.
            string format = this.GetProperty("General", "Format", null);
            string duration = this.GetProperty("General", "Duration", null);
            if (format != null && duration != null)
            {
                _webClient.CancelAsync();
                _cancelled = true;
            }
        }
        /// <summary>
        /// Replaces the table with a General group taken from the default media:content of the Atom
        /// entry. The duration attribute is in seconds and is stored in milliseconds, so "212"
        /// becomes "212000". If no default content node is found, the General group stays empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ParseYoutubeServiceResponse(string filePath)
        {
            string group = "General";
            _property.Clear();
            Dictionary<string, string> tmp = new Dictionary<string, string>();
            _property.Add(group, tmp);

            XmlDocument youtubeServiceResponse = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities named in the
            // response.
            youtubeServiceResponse.XmlResolver = null;
            youtubeServiceResponse.Load(filePath);

            XmlNamespaceManager xnm = new XmlNamespaceManager(youtubeServiceResponse.NameTable);
            xnm.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            xnm.AddNamespace("media", "http://search.yahoo.com/mrss/");
            xnm.AddNamespace("gd", "http://schemas.google.com/g/2005");
            xnm.AddNamespace("yt", "http://gdata.youtube.com/schemas/2007");

            XmlNode content = youtubeServiceResponse.SelectSingleNode("/atom:entry/media:group/media:content[@isDefault='true']", xnm);
            if(content != null)
            {
                XmlAttribute duration = content.Attributes["duration"];
                XmlAttribute type = content.Attributes["type"];

                if (type != null)
                    _property[group].Add("InternetMediaType", type.InnerText);
                if (duration != null)
                {
                    double value = 0;
                    // A duration that does not parse as a number is skipped and leaves no Duration
                    // entry.
                    if (double.TryParse(duration.Value, out value))
                    {
                        _property[group].Add("Duration", string.Format("{0}", value * 1000));
                    }
                }                

            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ExecuteMediaInfo(string filePath)
        {
            // Clearing first keeps repeated runs during a download from merging fields from
            // different amounts of data.
            _property.Clear();
            // The path is quoted so that a path with spaces reaches the tool as one argument.
            string arguments = string.Format("--Full --Language=raw \"{0}\"", filePath);
            Process hijo = new Process();
            hijo.StartInfo.UseShellExecute = false;
            hijo.StartInfo.CreateNoWindow = true;
            hijo.StartInfo.ErrorDialog = false;
            hijo.StartInfo.FileName = _executablePath;
            hijo.StartInfo.Arguments = arguments;
            hijo.StartInfo.RedirectStandardOutput = true;
            hijo.Start();
            StreamReader Salida = hijo.StandardOutput;
            // Reads until the tool closes its output, so this waits for the whole listing before
            // parsing.
            string output = Salida.ReadToEnd();
            Salida.Close();
            StringReader stringReader = new StringReader(output);
            string line = "";
            string groupName = null;
            // Output format: a line with no colon after its first character starts a new group,
            // and "tag : value" lines belong to the current group. Splitting at the first colon
            // keeps colons inside values, so "Duration : 00:03:12" gives tag "Duration" and value
            // "00:03:12". Key-value lines seen before any group header are also taken as group
            // names. A repeated tag in one group keeps its last value; a repeated group name makes
            // Add throw.
            while ((line = stringReader.ReadLine()) != null)
            {
                if (line.Length > 0) 
                { 
                    int indexOf = line.IndexOf(':');
                    if (indexOf > 0 && groupName != null)
                    {
                        string tag = line.Substring(0, indexOf).Trim();
                        string value = line.Substring(indexOf + 1).Trim();
                        _property[groupName][tag] = value;
                    }
                    else
                    {
                        groupName = line.Trim();
                        Dictionary<string, string> tmp = new Dictionary<string, string>();
                        _property.Add(groupName, tmp);
                    }
                }
            }            
        }
        /// <summary>
        /// Returns defaultValue when either the group or the tag is missing; names are matched
        /// case-sensitively. The lock makes a read wait for a parse that is under way, so a read
        /// never sees a half-filled table.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string GetProperty(string groupName, string name, string defaultValue)
        {
            if(_property.Keys.Contains(groupName) && _property[groupName].Keys.Contains(name))
                return _property[groupName][name];
            else
                return defaultValue;
        }
        /// <summary>
        /// Creates the group when needed, then inserts or overwrites the tag. A later parse clears
        /// values set here.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetProperty(string groupName, string name, string value)
        {
            if(!_property.Keys.Contains(groupName))
            {
                _property.Add(groupName, new Dictionary<string,string>() );
            }

            if(!_property[groupName].Keys.Contains(name))
                _property[groupName].Add(name, value);
            else
                _property[groupName][name] = value;
        }
    }
}

using System;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;
using AxShockwaveFlashObjects;

namespace AVIndexer
{
    /// <summary>
    /// Calls the YouTube chromeless player's API in a Flash control: each call is an invoke request
    /// in the Flash external API's XML (arguments as &lt;string&gt;, &lt;number&gt;, &lt;true/&gt;,
    /// &lt;false/&gt;) and answers with a value in the same format. Times are in seconds.
    /// </summary>
    class YouTubePlayerProxy
    {
        private AxShockwaveFlash _flash;

        public YouTubePlayerProxy(AxShockwaveFlash flash)
        {
            _flash = flash;
        }

        public void PlayVideo()
        {
            Call("playVideo");
        }

        public void StopVideo()
        {
            Call("stopVideo");
        }

        public void PauseVideo()
        {
            Call("pauseVideo");
        }

        public void CueVideoByUrl(string url, double startSeconds)
        {
            Call("cueVideoByUrl", url, startSeconds);
        }

        public double GetDuration()
        {
            return Number(Call("getDuration"));
        }

        public double GetCurrentTime()
        {
            return Number(Call("getCurrentTime"));
        }

        public void SeekTo(double seconds, bool allowSeekAhead)
        {
            Call("seekTo", seconds, allowSeekAhead);
        }

        public int GetVolume()
        {
            return (int)Number(Call("getVolume"));
        }

        public void SetVolume(int volume)
        {
            Call("setVolume", volume);
        }

        private string Call(string name, params object[] args)
        {
            StringBuilder request = new StringBuilder();
            request.AppendFormat("<invoke name=\"{0}\" returntype=\"xml\"><arguments>", name);
            foreach (object arg in args)
            {
                if (arg is string)
                    request.AppendFormat("<string>{0}</string>", SecurityElement.Escape((string)arg));
                else if (arg is bool)
                    request.Append((bool)arg ? "<true/>" : "<false/>");
                else
                    request.AppendFormat(CultureInfo.InvariantCulture, "<number>{0}</number>", arg);
            }
            request.Append("</arguments></invoke>");
            return _flash.CallFunction(request.ToString());
        }

        /// <summary>
        /// The value of a &lt;number&gt; or &lt;string&gt; answer; 0 for any other.
        /// </summary>
        private static double Number(string answer)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(answer);
            double value;
            if (double.TryParse(doc.DocumentElement.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }
    }
}

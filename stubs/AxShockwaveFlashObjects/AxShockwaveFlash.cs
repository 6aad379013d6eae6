// Stand-in for the Shockwave Flash ActiveX control (a renderer, not rebuilt here): it plays
// nothing and shows nothing. CallFunction answers the YouTube chromeless player's calls that
// YouTubePlayerProxy makes, in the Flash external API's XML, from its own state: the cued URL,
// playing, paused or stopped, the position from the time played, the volume.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace AxShockwaveFlashObjects
{
    public class AxShockwaveFlash : Control
    {
        private string _url;
        private double _position;
        private readonly Stopwatch _played = new Stopwatch();
        private bool _paused;
        private int _volume = 100;

        public string CallFunction(string request)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(request);
            XmlNodeList args = doc.SelectNodes("/invoke/arguments/*");
            switch (doc.DocumentElement.GetAttribute("name"))
            {
                case "cueVideoByUrl":
                    _url = args[0].InnerText;
                    _position = args.Count > 1 ? Number(args[1]) : 0;
                    _played.Reset();
                    _paused = false;
                    break;
                case "playVideo":
                    _played.Start();
                    _paused = false;
                    break;
                case "pauseVideo":
                    _played.Stop();
                    _paused = true;
                    break;
                case "stopVideo":
                    _position = 0;
                    _played.Reset();
                    _paused = false;
                    break;
                case "seekTo":
                    // As the player does: paused stays paused, any other state plays.
                    _position = Number(args[0]);
                    _played.Reset();
                    if (!_paused)
                        _played.Start();
                    break;
                case "setVolume":
                    _volume = (int)Number(args[0]);
                    break;
                case "getCurrentTime":
                    return Answer(_position + _played.Elapsed.TotalSeconds);
                case "getVolume":
                    return Answer(_volume);
                default:
                    throw new ArgumentException("Funzione sconosciuta: " + request);
            }
            return "<undefined/>";
        }

        private static double Number(XmlNode value)
        {
            return double.Parse(value.InnerText, CultureInfo.InvariantCulture);
        }

        private static string Answer(double value)
        {
            return "<number>" + value.ToString(CultureInfo.InvariantCulture) + "</number>";
        }
    }
}

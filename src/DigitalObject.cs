using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using AVIndexer.DL;

namespace AVIndexer
{
    /// <summary>
    /// A digital object of a library: its Uri is where the library keeps it.
    /// </summary>
    public class DigitalObject : IDigitalObject
    {
        private Uri _uri;
        private string _id;
        private string _label;

        public DigitalObject(string uri, string id, string label)
        {
            _uri = new Uri(uri);
            _id = id;
            _label = label;
        }

        public Uri Uri
        {
            get { return _uri; }
        }

        public string Id
        {
            get { return _id; }
        }

        public string Label
        {
            get { return _label; }
        }

        public string Text
        {
            get { return String.Format("{0} ({1})", _label, _id); }
        }

        /// <summary>
        /// Read from the Uri on each call: the files of the object's folder, or the Fedora
        /// datastream list, where a datastream's Uri is its content or, for a redirected (R) or
        /// external (E) one, its location.
        /// </summary>
        public List<DataStream> DataStreamList
        {
            get
            {
                List<DataStream> list = new List<DataStream>();
                if (_uri.IsFile)
                {
                    string[] files = Directory.GetFiles(_uri.LocalPath);
                    Array.Sort(files, StringComparer.Ordinal);
                    foreach (string file in files)
                        list.Add(new DataStream(Path.GetFileName(file), new Uri(Path.GetFullPath(file))));
                    return list;
                }
                string objectUri = _uri.AbsoluteUri.TrimEnd('/');
                foreach (XmlElement datastream in LoadXml(objectUri + "/datastreams?format=xml").GetElementsByTagName("datastream", "*"))
                {
                    string dsUri = objectUri + "/datastreams/" + datastream.GetAttribute("dsid");
                    XmlDocument profile = LoadXml(dsUri + "?format=xml");
                    string controlGroup = profile.GetElementsByTagName("dsControlGroup", "*")[0].InnerText;
                    bool isReference = controlGroup == "R" || controlGroup == "E";
                    list.Add(new DataStream(datastream.GetAttribute("dsid"),
                        new Uri(isReference ? profile.GetElementsByTagName("dsLocation", "*")[0].InnerText : dsUri + "/content")));
                }
                return list;
            }
        }

        private static XmlDocument LoadXml(string uri)
        {
            XmlDocument document = new XmlDocument();
            using (WebClient client = new WebClient())
            {
                document.Load(new MemoryStream(client.DownloadData(uri)));
            }
            return document;
        }
    }
}

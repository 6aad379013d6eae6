using System;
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
    }
}

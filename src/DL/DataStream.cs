using System;

namespace AVIndexer.DL
{
    /// <summary>
    /// A datastream of a digital object: its id and where its content is read.
    /// </summary>
    public class DataStream
    {
        private string _id;
        private Uri _uri;

        public DataStream(string id, Uri uri)
        {
            _id = id;
            _uri = uri;
        }

        public string Id
        {
            get { return _id; }
        }

        public Uri Uri
        {
            get { return _uri; }
        }
    }
}

/*
 * Keeps loaded thesauri keyed by URI and hands them out on request. Load reads a SKOS thesaurus
 * from a local path or downloads a remote one first, then stores it through Add. Get loads a
 * missing URI on demand, so callers need not call Load first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using AVIndexer.Thesaurus;

namespace AVIndexer
{
    class ThesaurusManager
    {
        private Dictionary<Uri, IThesaurus> _dictionary = new Dictionary<Uri, IThesaurus>();

        public Uri Load(string fileName)
        {
            SkosThesaurus thesaurus = SkosThesaurus.Load(fileName);
            // The key is the absolute path as a URI, so a relative name is resolved against the
            // current directory.
            Uri uri = new Uri(Path.GetFullPath(fileName));
            Add(uri, thesaurus);
            return uri;
        }

        public Uri Load(Uri url)
        {
            if (url.IsFile)
            {
                Add(url, SkosThesaurus.Load(url.LocalPath));
            } 
            else 
            {
                // A remote thesaurus is first downloaded to a new temporary file, because
                // SkosThesaurus.Load reads from a file name; the file is deleted once read.
                String tempFileName = Path.GetTempFileName();
                WebClient wc = new WebClient();
                try
                {
                    wc.DownloadFile(url, tempFileName);
                    Add(url, SkosThesaurus.Load(tempFileName));
                }
                finally
                {
                    wc.Dispose();
                    File.Delete(tempFileName);
                }
            }
            return url;
        }

        public void Add(Uri uri, IThesaurus thesaurus)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so loading the same URI
            // twice fails.
            _dictionary.Add(uri, thesaurus);
        }

        public void Clear()
        {
            _dictionary.Clear();
        }

        public void Remove(Uri uri)
        {
            if (_dictionary.ContainsKey(uri))
            {
                _dictionary.Remove(uri);
            }
        }

        public bool Contains(Uri uri)
        {
            return _dictionary.ContainsKey(uri);
        }

        public IThesaurus Get(Uri uri)
        {
            if (!_dictionary.ContainsKey(uri))
            {
                // Load stores the thesaurus under this same URI, so the lookup below finds it. If
                // the load fails, its exception propagates instead.
                Load(uri);
            }
            return _dictionary[uri];
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }
    }
}

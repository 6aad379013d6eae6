using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using AVIndexer.DL;

namespace AVIndexer
{
    /// <summary>
    /// A library kept in a folder: an object is a subfolder named by its PID, a datastream a file
    /// in it named by its id, the label the dc:title of its DC datastream (oai_dc, as Fedora writes
    /// it). Files hold the content, so a redirected or external datastream is fetched from its
    /// location. There are no content models.
    /// </summary>
    public class FileSystemRepository : IDigitalLibrary
    {
        public static string Label = "File system";
        /// <summary>
        /// The namespace of the PIDs chosen by Create, the one a Fedora server uses by default.
        /// </summary>
        public static string PIDNamespace = "changeme";
        private const string OaiDcNamespace = "http://www.openarchives.org/OAI/2.0/oai_dc/";
        private const string DcNamespace = "http://purl.org/dc/elements/1.1/";
        private string _root;

        /// <summary>
        /// The folder is made if it does not exist yet.
        /// </summary>
        public void Open(string path)
        {
            Directory.CreateDirectory(path);
            _root = path;
        }

        private string ObjectPath(string pid)
        {
            return Path.Combine(_root, pid);
        }

        public DigitalObject Get(string pid)
        {
            if (String.IsNullOrEmpty(pid) || !Directory.Exists(ObjectPath(pid)))
                return null;
            XmlDocument dc = ReadDC(pid);
            XmlNode title = dc == null ? null : dc.SelectSingleNode("/oai_dc:dc/dc:title", Namespaces(dc));
            return new DigitalObject(new Uri(Path.GetFullPath(ObjectPath(pid))).AbsoluteUri, pid, title == null ? "" : title.InnerText);
        }

        public void Delete(string pid)
        {
            Directory.Delete(ObjectPath(pid), true);
        }

        /// <summary>
        /// Makes the folder and its DC datastream; an empty pid takes the first free
        /// PIDNamespace:n. An existing object is an error, as in Fedora.
        /// </summary>
        public DigitalObject Create(string pid, string label)
        {
            if (String.IsNullOrEmpty(pid))
            {
                int n = 1;
                while (Directory.Exists(ObjectPath(PIDNamespace + ":" + n)))
                    n++;
                pid = PIDNamespace + ":" + n;
            }
            if (Directory.Exists(ObjectPath(pid)))
                throw new IOException(String.Format("L'oggetto digitale '{0}' esiste già", pid));
            Directory.CreateDirectory(ObjectPath(pid));
            File.WriteAllText(Path.Combine(ObjectPath(pid), "DC"), String.Format(
                "<oai_dc:dc xmlns:oai_dc=\"{0}\" xmlns:dc=\"{1}\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                "xsi:schemaLocation=\"http://www.openarchives.org/OAI/2.0/oai_dc/ http://www.openarchives.org/OAI/2.0/oai_dc.xsd\">\n" +
                "  <dc:title>{2}</dc:title>\n  <dc:identifier>{3}</dc:identifier>\n</oai_dc:dc>\n",
                OaiDcNamespace, DcNamespace, SecurityElement.Escape(label), SecurityElement.Escape(pid)), new UTF8Encoding(false));
            return Get(pid);
        }

        public List<IAVModel> GetModelList()
        {
            return new List<IAVModel>();
        }

        public List<DigitalObject> GetCollectionList()
        {
            List<DigitalObject> list = new List<DigitalObject>();
            string[] folders = Directory.GetDirectories(_root);
            Array.Sort(folders, StringComparer.Ordinal);
            foreach (string folder in folders)
            {
                string pid = Path.GetFileName(folder);
                XmlDocument dc = ReadDC(pid);
                if (dc == null)
                    continue;
                foreach (XmlNode type in dc.SelectNodes("/oai_dc:dc/dc:type", Namespaces(dc)))
                {
                    if (type.InnerText == "collection")
                    {
                        list.Add(Get(pid));
                        break;
                    }
                }
            }
            return list;
        }

        private XmlDocument ReadDC(string pid)
        {
            string file = Path.Combine(ObjectPath(pid), "DC");
            if (!File.Exists(file))
                return null;
            XmlDocument document = new XmlDocument();
            document.Load(file);
            return document;
        }

        private static XmlNamespaceManager Namespaces(XmlDocument document)
        {
            XmlNamespaceManager nm = new XmlNamespaceManager(document.NameTable);
            nm.AddNamespace("dc", DcNamespace);
            nm.AddNamespace("oai_dc", OaiDcNamespace);
            return nm;
        }

        public string GetDataStreamContent(string pid, string dsId)
        {
            return File.ReadAllText(Path.Combine(ObjectPath(pid), dsId), Encoding.UTF8);
        }

        public void modifyDatastream(string pid, string dsId, byte[] content)
        {
            string file = Path.Combine(ObjectPath(pid), dsId);
            if (!File.Exists(file))
                throw new FileNotFoundException(String.Format("Il datastream '{0}' di '{1}' non esiste", dsId, pid), file);
            File.WriteAllBytes(file, content);
        }

        /// <summary>
        /// Writes the content, or else the one read from dsLocation; the other arguments have no
        /// place in a folder. An existing datastream is an error, as in Fedora.
        /// </summary>
        public void addDatastream(string pid, string dsId, string controlGroup, string dsLocation, string[] altIDs,
            string dsLabel, bool versionable, string dsState, string formatURI, string checksumType,
            string checksum, string mimeType, string logMessage, byte[] content)
        {
            string file = Path.Combine(ObjectPath(pid), dsId);
            if (File.Exists(file))
                throw new IOException(String.Format("Il datastream '{0}' di '{1}' esiste già", dsId, pid));
            if (content == null)
            {
                using (WebClient client = new WebClient())
                {
                    content = client.DownloadData(dsLocation);
                }
            }
            File.WriteAllBytes(file, content);
        }
    }
}

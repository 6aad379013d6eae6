// A small stand-in for a Fedora Commons 3 server: only the REST calls that AVIndexer's
// FedoraRepository makes, under http://127.0.0.1:PORT/fedora. Objects are kept in the data folder
// (one subfolder per object: object.xml with the properties, one file per datastream content).
// Reads are open; writes need the HTTP Basic credentials given to it; credentials that are sent
// and wrong are refused on any call. Not Fedora: findObjects answers in one page (no session
// token), ingest makes empty objects only (no FOXML), no versions, no XACML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace FedoraServer
{
    /// <summary>
    /// A request is read whole and its Authorization header is compared with the one built from the
    /// given user and password. The path is then split into unescaped segments and routed on the
    /// method plus the segment count, so "GET 5" is a datastream profile and "GET 6" its content.
    /// Each handler reloads object.xml from disk under one lock and saves it back. A FedoraError
    /// thrown anywhere becomes a plain-text answer with its status; any other exception becomes a
    /// 500.
    /// </summary>
    public class Server
    {
        private const string DcNamespace = "http://purl.org/dc/elements/1.1/";
        private static readonly Regex PIDSyntax = new Regex(@"^([A-Za-z0-9]|-|\.)+:(([A-Za-z0-9])|-|\.|~|_|(%[0-9A-F]{2}))+\z");
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _data;
        private readonly string _authorization;
        private readonly int _port;

        public Server(int port, string dataFolder, string user, string password)
        {
            _port = port;
            _data = dataFolder;
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            _listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", port));
        }

        public string BaseUrl
        {
            get { return String.Format("http://127.0.0.1:{0}/fedora", _port); }
        }

        public void Start()
        {
            Directory.CreateDirectory(_data);
            // A new Fedora 3 repository holds the system content models, each an object whose
            // RELS-EXT has the model fedora-system:ContentModel-3.0.
            if (Directory.GetDirectories(_data).Length == 0)
            {
                string[] kinds = { "ContentModel", "Content Model Objects", "FedoraObject", "All Objects",
                    "ServiceDefinition", "Service Definition Objects", "ServiceDeployment", "Service Deployment Objects" };
                for (int i = 0; i < kinds.Length; i += 2)
                {
                    string pid = "fedora-system:" + kinds[i] + "-3.0";
                    Ingest(pid, "Content Model Object for " + kinds[i + 1]);
                    string rels = "<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"><rdf:Description rdf:about=\"info:fedora/" + pid + "\">" +
                        "<hasModel xmlns=\"info:fedora/fedora-system:def/model#\" rdf:resource=\"info:fedora/fedora-system:ContentModel-3.0\"/></rdf:Description></rdf:RDF>";
                    AddDatastream(LoadObject(pid), "RELS-EXT", "X", "RDF Statements about this object", "application/rdf+xml", null, Encoding.UTF8.GetBytes(rels));
                }
            }
            _listener.Start();
            Thread thread = new Thread(Listen);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    FedoraError error = ex as FedoraError;
                    try
                    {
                        Send(context, error != null ? error.Status : 500, "text/plain", Encoding.UTF8.GetBytes(error != null ? error.Message : ex.ToString()));
                    }
                    catch (Exception)
                    {
                        // The connection is gone, or the listener already answered it.
                    }
                }
            }
        }

        private class FedoraError : Exception
        {
            public readonly int Status;

            public FedoraError(int status, string message) : base(message)
            {
                Status = status;
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string method = request.HttpMethod;
            byte[] body;
            using (MemoryStream memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            string authorization = request.Headers["Authorization"];
            if ((authorization != null && authorization != _authorization) || (authorization == null && method != "GET"))
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Fedora Repository Server\"");
                throw new FedoraError(401, "Unauthorized");
            }
            string[] parts = request.Url.AbsolutePath.Trim('/').Split('/');
            for (int i = 0; i < parts.Length; i++)
                parts[i] = Uri.UnescapeDataString(parts[i]);
            if (parts.Length < 2 || parts[0] != "fedora" || parts[1] != "objects")
                throw new FedoraError(404, "Not found: " + request.Url.AbsolutePath);
            string route = method + " " + parts.Length;
            if ((parts.Length >= 4 && parts[3] != "datastreams") || (parts.Length == 6 && parts[5] != "content"))
                route = "?";
            lock (this)
            {
                switch (route)
                {
                    case "GET 2":
                        // Fedora's findObjects answers in HTML unless resultFormat=xml is given,
                        // and lists only the fields whose flags are set; the stub always answers
                        // XML with pid and label and ignores those parameters and maxResults.
                        Send(context, 200, "text/xml", FindObjects(request.QueryString["query"], request.QueryString["terms"]));
                        break;
                    case "POST 3":
                        string pid = Ingest(parts[2], request.QueryString["label"]);
                        Send(context, 201, "text/plain", Encoding.UTF8.GetBytes(pid));
                        break;
                    case "GET 3":
                        Send(context, 200, "text/xml", ObjectProfile(LoadObject(parts[2])));
                        break;
                    case "DELETE 3":
                        LoadObject(parts[2]);
                        Directory.Delete(ObjectFolder(parts[2]), true);
                        Send(context, 200, "text/plain", new byte[0]);
                        break;
                    case "GET 4":
                        Send(context, 200, "text/xml", ListDatastreams(LoadObject(parts[2])));
                        break;
                    case "GET 5":
                        Send(context, 200, "text/xml", DatastreamProfile(parts[2], Datastream(LoadObject(parts[2]), parts[4])));
                        break;
                    case "POST 5":
                    case "PUT 5":
                        XmlElement datastream = WriteDatastream(parts[2], parts[4], method == "POST", request, body);
                        Send(context, method == "POST" ? 201 : 200, "text/xml", DatastreamProfile(parts[2], datastream));
                        break;
                    case "GET 6":
                        SendContent(context, parts[2], Datastream(LoadObject(parts[2]), parts[4]));
                        break;
                    default:
                        throw new FedoraError(405, "Not supported by the stand-in: " + method + " " + request.Url.AbsolutePath);
                }
            }
        }

        private static void Send(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private string ObjectFolder(string pid)
        {
            return Path.Combine(_data, Uri.EscapeDataString(pid));
        }

        private string ContentFile(string pid, string dsId)
        {
            return Path.Combine(ObjectFolder(pid), Uri.EscapeDataString(dsId) + ".content");
        }

        private XmlDocument LoadObject(string pid)
        {
            string file = Path.Combine(ObjectFolder(pid), "object.xml");
            if (!File.Exists(file))
                throw new FedoraError(404, "Object not found in low-level storage: " + pid);
            XmlDocument document = new XmlDocument();
            document.Load(file);
            return document;
        }

        private void SaveObject(XmlDocument document)
        {
            document.Save(Path.Combine(ObjectFolder(document.DocumentElement.GetAttribute("pid")), "object.xml"));
        }

        private static XmlElement Datastream(XmlDocument document, string dsId)
        {
            foreach (XmlElement datastream in document.DocumentElement.ChildNodes)
            {
                if (datastream.GetAttribute("id") == dsId)
                    return datastream;
            }
            throw new FedoraError(404, "No datastream " + dsId + " in " + document.DocumentElement.GetAttribute("pid"));
        }

        private static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
        }

        /// <summary>
        /// POST /objects/{pid|new}?label: an empty object with the DC that Fedora makes; "new"
        /// takes the next changeme:n.
        /// </summary>
        private string Ingest(string pid, string label)
        {
            if (pid == "new")
            {
                int n = 0;
                foreach (string folder in Directory.GetDirectories(_data))
                {
                    string existing = Uri.UnescapeDataString(Path.GetFileName(folder));
                    int number;
                    if (existing.StartsWith("changeme:") && int.TryParse(existing.Substring(9), out number))
                        n = Math.Max(n, number);
                }
                pid = "changeme:" + (n + 1);
            }
            if (!PIDSyntax.IsMatch(pid) || pid.Length > 64)
                throw new FedoraError(500, "org.fcrepo.server.errors.MalformedPidException: Invalid PID: " + pid);
            if (Directory.Exists(ObjectFolder(pid)))
                throw new FedoraError(500, "org.fcrepo.server.errors.ObjectExistsException: The PID '" + pid + "' already exists in the registry; the object can't be re-created.");
            Directory.CreateDirectory(ObjectFolder(pid));
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("object");
            root.SetAttribute("pid", pid);
            root.SetAttribute("label", label ?? "");
            root.SetAttribute("created", Now());
            document.AppendChild(root);
            SaveObject(document);
            string dc = "<oai_dc:dc xmlns:oai_dc=\"http://www.openarchives.org/OAI/2.0/oai_dc/\" xmlns:dc=\"" + DcNamespace + "\" " +
                "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.openarchives.org/OAI/2.0/oai_dc/ http://www.openarchives.org/OAI/2.0/oai_dc.xsd\">\n" +
                "  <dc:title>" + SecurityElement.Escape(label ?? "") + "</dc:title>\n  <dc:identifier>" + pid + "</dc:identifier>\n</oai_dc:dc>\n";
            AddDatastream(document, "DC", "X", "Dublin Core Record for this object", "text/xml", null, Encoding.UTF8.GetBytes(dc));
            return pid;
        }

        private void AddDatastream(XmlDocument document, string dsId, string controlGroup, string label, string mimeType, string location, byte[] content)
        {
            XmlElement datastream = document.CreateElement("datastream");
            datastream.SetAttribute("id", dsId);
            datastream.SetAttribute("controlGroup", controlGroup);
            datastream.SetAttribute("label", label ?? "");
            datastream.SetAttribute("mimeType", mimeType ?? "");
            datastream.SetAttribute("location", location ?? "");
            datastream.SetAttribute("state", "A");
            datastream.SetAttribute("created", Now());
            document.DocumentElement.AppendChild(datastream);
            SaveObject(document);
            if (content != null)
                File.WriteAllBytes(ContentFile(document.DocumentElement.GetAttribute("pid"), dsId), content);
        }

        /// <summary>
        /// POST (add) or PUT (modify) /objects/{pid}/datastreams/{dsid}: the body is the content;
        /// an added one keeps the query's controlGroup, dsLabel, mimeType and dsLocation.
        /// </summary>
        private XmlElement WriteDatastream(string pid, string dsId, bool add, HttpListenerRequest request, byte[] body)
        {
            XmlDocument document = LoadObject(pid);
            string controlGroup = request.QueryString["controlGroup"] ?? "M";
            string location = request.QueryString["dsLocation"];
            if (add)
            {
                foreach (XmlElement existing in document.DocumentElement.ChildNodes)
                {
                    if (existing.GetAttribute("id") == dsId)
                        throw new FedoraError(500, "Datastream " + dsId + " already exists in " + pid);
                }
                if (dsId == "RELS-EXT" && controlGroup != "X" && controlGroup != "M")
                    throw new FedoraError(400, "RELS-EXT must have control group X or M");
                if ((controlGroup == "R" || controlGroup == "E") && String.IsNullOrEmpty(location))
                    throw new FedoraError(400, "dsLocation is needed for control group " + controlGroup);
                // Fedora can also fetch an M or X datastream's content from dsLocation; here the
                // body is the only source, and the location of an M or X datastream is not kept.
                if ((controlGroup == "M" || controlGroup == "X") && body.Length == 0)
                    throw new FedoraError(400, "The stand-in needs the content in the request body");
                string mimeType = request.QueryString["mimeType"] ?? request.ContentType;
                AddDatastream(document, dsId, controlGroup, request.QueryString["dsLabel"], mimeType, controlGroup == "R" || controlGroup == "E" ? location : null, body.Length > 0 ? body : null);
                return Datastream(document, dsId);
            }
            // Fedora's modifyDatastream also applies dsLabel, mimeType, dsLocation and the other
            // query parameters; on PUT the stub ignores them and only replaces the content when a
            // body is sent.
            XmlElement datastream = Datastream(document, dsId);
            if (body.Length > 0)
                File.WriteAllBytes(ContentFile(pid, dsId), body);
            return datastream;
        }

        private void SendContent(HttpListenerContext context, string pid, XmlElement datastream)
        {
            string mimeType = datastream.GetAttribute("mimeType");
            // R and E datastreams get no content file, so this read throws and the client gets a
            // 500, where Fedora would redirect to or fetch their dsLocation.
            Send(context, 200, mimeType.Length > 0 ? mimeType : "application/octet-stream", File.ReadAllBytes(ContentFile(pid, datastream.GetAttribute("id"))));
        }

        /// <summary>
        /// GET /objects?query=...|terms=...: query is conditions such as "pid~demo:*" or
        /// "type=collection" joined by spaces (= exact, ~ with * and ? wildcards, ignoring case),
        /// on pid, label and the DC fields; terms matches any of them.
        /// </summary>
        private byte[] FindObjects(string query, string terms)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<result xmlns=\"http://www.fedora.info/definitions/1/0/types/\">\n  <resultList>\n");
            string[] folders = Directory.GetDirectories(_data);
            Array.Sort(folders, StringComparer.Ordinal);
            foreach (string folder in folders)
            {
                if (!File.Exists(Path.Combine(folder, "object.xml")))
                    continue;
                XmlDocument document = LoadObject(Uri.UnescapeDataString(Path.GetFileName(folder)));
                string pid = document.DocumentElement.GetAttribute("pid");
                string label = document.DocumentElement.GetAttribute("label");
                List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
                fields.Add(new KeyValuePair<string, string>("pid", pid));
                fields.Add(new KeyValuePair<string, string>("label", label));
                if (File.Exists(ContentFile(pid, "DC")))
                {
                    XmlDocument dc = new XmlDocument();
                    dc.Load(ContentFile(pid, "DC"));
                    foreach (XmlNode node in dc.DocumentElement.ChildNodes)
                    {
                        if (node.NamespaceURI == DcNamespace)
                            fields.Add(new KeyValuePair<string, string>(node.LocalName, node.InnerText));
                    }
                }
                if (Matches(fields, query, terms))
                    xml.AppendFormat("    <objectFields>\n      <pid>{0}</pid>\n      <label>{1}</label>\n    </objectFields>\n", SecurityElement.Escape(pid), SecurityElement.Escape(label));
            }
            xml.Append("  </resultList>\n</result>\n");
            return Encoding.UTF8.GetBytes(xml.ToString());
        }

        private static bool Matches(List<KeyValuePair<string, string>> fields, string query, string terms)
        {
            if (!String.IsNullOrEmpty(terms))
                return fields.Exists(f => Like(f.Value, terms));
            foreach (string condition in (query ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Match m = Regex.Match(condition, @"^(\w+)(=|~)(.*)$");
                if (!m.Success)
                    throw new FedoraError(400, "The stand-in knows only = and ~ conditions: " + condition);
                string name = m.Groups[1].Value;
                string value = m.Groups[3].Value.Trim('\'');
                bool like = m.Groups[2].Value == "~";
                if (!fields.Exists(f => f.Key == name && (like ? Like(f.Value, value) : f.Value == value)))
                    return false;
            }
            return true;
        }

        private static bool Like(string text, string pattern)
        {
            string regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(text, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private byte[] ObjectProfile(XmlDocument document)
        {
            XmlElement o = document.DocumentElement;
            string pid = o.GetAttribute("pid");
            // Unlike Fedora's object profile, this one has no objState, objOwnerId or objModels,
            // and objLastModDate always repeats the creation time, even after datastreams change.
            string xml = String.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<objectProfile xmlns=\"http://www.fedora.info/definitions/1/0/access/\" pid=\"{0}\">\n" +
                "  <objLabel>{1}</objLabel>\n" +
                "  <objCreateDate>{2}</objCreateDate>\n  <objLastModDate>{2}</objLastModDate>\n</objectProfile>\n",
                SecurityElement.Escape(pid), SecurityElement.Escape(o.GetAttribute("label")), o.GetAttribute("created"));
            return Encoding.UTF8.GetBytes(xml);
        }

        private byte[] ListDatastreams(XmlDocument document)
        {
            string pid = document.DocumentElement.GetAttribute("pid");
            StringBuilder xml = new StringBuilder(String.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<objectDatastreams xmlns=\"http://www.fedora.info/definitions/1/0/access/\" pid=\"{0}\" baseURL=\"{1}/\">\n",
                SecurityElement.Escape(pid), BaseUrl));
            foreach (XmlElement datastream in document.DocumentElement.ChildNodes)
            {
                xml.AppendFormat("  <datastream dsid=\"{0}\" label=\"{1}\" mimeType=\"{2}\"/>\n", SecurityElement.Escape(datastream.GetAttribute("id")),
                    SecurityElement.Escape(datastream.GetAttribute("label")), SecurityElement.Escape(datastream.GetAttribute("mimeType")));
            }
            xml.Append("</objectDatastreams>\n");
            return Encoding.UTF8.GetBytes(xml.ToString());
        }

        private byte[] DatastreamProfile(string pid, XmlElement datastream)
        {
            string dsId = datastream.GetAttribute("id");
            string controlGroup = datastream.GetAttribute("controlGroup");
            string location = controlGroup == "R" || controlGroup == "E" ? datastream.GetAttribute("location") : pid + "+" + dsId + "+" + dsId + ".0";
            string file = ContentFile(pid, dsId);
            string xml = String.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<datastreamProfile xmlns=\"http://www.fedora.info/definitions/1/0/management/\" pid=\"{0}\" dsID=\"{1}\">\n" +
                "  <dsLabel>{2}</dsLabel>\n  <dsVersionID>{1}.0</dsVersionID>\n  <dsCreateDate>{3}</dsCreateDate>\n  <dsState>{4}</dsState>\n  <dsMIME>{5}</dsMIME>\n" +
                "  <dsControlGroup>{6}</dsControlGroup>\n  <dsSize>{7}</dsSize>\n  <dsLocation>{8}</dsLocation>\n" +
                "  <dsLocationType>{9}</dsLocationType>\n</datastreamProfile>\n",
                SecurityElement.Escape(pid), SecurityElement.Escape(dsId), SecurityElement.Escape(datastream.GetAttribute("label")), datastream.GetAttribute("created"),
                datastream.GetAttribute("state"), SecurityElement.Escape(datastream.GetAttribute("mimeType")), controlGroup,
                File.Exists(file) ? new FileInfo(file).Length : 0, SecurityElement.Escape(location), controlGroup == "R" || controlGroup == "E" ? "URL" : "INTERNAL_ID");
            return Encoding.UTF8.GetBytes(xml);
        }
    }
}
